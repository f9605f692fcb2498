/*
 * Binds a trading window to one trading account chosen in a ribbon combo and keeps that choice
 * linked across windows. It colors a frame by account and turns JSON hotkey, saved-order and paste
 * text into HotkeyRun statements. CreateInThread either reuses a registered window for the type
 * and account key or starts an STA thread whose message loop owns a new window. Choosing a combo
 * item sets Account, whose setter calls OnAccountChanging, updates AccountKey and caption, then
 * calls OnAccountChanged. JSONPaste splits and authorizes statements on the caller's thread, then
 * runs them in order on a background task.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

using PRIRONOR.Util;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.RegWin;
using PRIRONOR.Charting;
using PRIRONOR.Util.ServerShared;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace PRIRONOR.Trading
{
    /// <summary>
    /// Base form for all trading window types; CreateInThread refuses any type that does not derive
    /// from it. Account, link flag and pause counters are per window, while AccountLinkChanged is
    /// static and shared by every instance, so one window's account switch reaches all open trading
    /// windows.
    /// </summary>
    public class TradeWindowBase : MTContentWindow, ITradeWin
    {
        /// <summary>
        /// Content area under the ribbon. UpdatePanelSize insets it by the border width on each
        /// side, so the form background, set from BorderColor, shows as a frame around it;
        /// VisibleBackgroundColor reads and writes this panel's back color.
        /// </summary>
        public Panel panelMain;
        /// <summary>The order, fill and position capsules this window shows (chart and DOM alike).</summary>
        public PRIRONOR.VTR VTR = new PRIRONOR.VTR();
        protected C1.Win.C1Ribbon.RibbonToolBar ribToolBarTradingWindows;
        protected C1.Win.C1Ribbon.RibbonButton ribBtTradeTicket;
        protected C1.Win.C1Ribbon.RibbonButton ribBtAccountView;
        protected C1.Win.C1Ribbon.RibbonButton ribBtTradeLog;
        /// <summary>
        /// Shows the lock or unlock image set by UpdateTradeLockIcon; pressed means the window's
        /// account currently needs no authorization prompt.
        /// </summary>
        protected C1.Win.C1Ribbon.RibbonToggleButton ribBtTradeLock;
        protected C1.Win.C1Ribbon.RibbonToolBar ribToolbarTradingAccount;
        /// <summary>
        /// Its pressed state is copied into KeepAccountLinked by UpdateAccountSyncButtonText and
        /// set back from that property in OnLayoutLoaded.
        /// </summary>
        protected C1.Win.C1Ribbon.RibbonToggleButton ribBtAccountSync;
        protected C1.Win.C1Ribbon.RibbonTab ribTabTrading;
        protected C1.Win.C1Ribbon.RibbonGroup ribGroupTradeMain;
        /// <summary>
        /// Account selector built by _populateAccounts: each item is a RibbonButton whose Name is
        /// the account key, Text the site and account display name, and Tag the TradeAccount.
        /// Several methods search it by Name, Text or Tag, and an item's position also picks that
        /// account's link color.
        /// </summary>
        protected C1.Win.C1Ribbon.RibbonComboBox ribCmbAccount;

        /// <summary>
        /// Cancels the background pass that paints colored images into the combo items; each
        /// _populateAccounts run cancels the previous source and creates a new one in its finally
        /// block.
        /// </summary>
        private CancellationTokenSource _populateCancel;

        /// <summary>
        /// Win32 system-command message id; WndProc watches it for two command values that switch
        /// the frame to the highlight color.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Parameterless constructor for the designer and for reflection; it forwards a null layout
        /// to the layout constructor.
        /// </summary>
        public TradeWindowBase() : this(null)
        {
        }

        /// <summary>
        /// Indicates whether trading is enabled for this window.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool TradingEnabled { get; protected set; } = true;

        /// <summary>
        /// Is the account synced on this window?
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool KeepAccountLinked { get; set; } = true;

        /// <summary>
        /// Trade commands sent from this window.
        /// </summary>
        public MTTradeCommandList PendingCommands { get; } = new MTTradeCommandList();

        /// <summary>
        /// Time of the last highlight started from WndProc; OnResizeBegin skips its own highlight
        /// for 2 seconds after it (20,000,000 ticks of 100 ns), so the two handlers don't both save
        /// the color.
        /// </summary>
        DateTime WndProcGot;

        /// <summary>
        /// Frame thickness in pixels. BorderWidth clamps it to zero or more, and
        /// OnVisualStyleChanged sets 1 for dark themes and 2 for light ones.
        /// </summary>
        private int _borderWidth = 2;
        /// <summary>
        /// Starts true, but the BorderShown setter keeps true only once the window is loaded, open
        /// and lists more than one account.
        /// </summary>
        private bool _borderShown = true;
        /// <summary>
        /// Color.Empty means no account color; the BorderColor setter then shows the panel's own
        /// background instead of a frame.
        /// </summary>
        private Color _borderColor = Color.Empty;
        /// <summary>
        /// Frame color kept while the move or size highlight is shown; OnResizeEnd restores it, and
        /// Color.Empty means there is nothing to restore.
        /// </summary>
        private Color SavedBackColor = Color.Empty;

        /// <summary>
        /// Starts true so combo selection changes during construction and layout loading are
        /// ignored; OnLoadCompleted clears it just before the first PopulateAccounts.
        /// </summary>
        protected bool IgnoreCMBSiteChange = true;
        /// <summary>
        /// Set around the programmatic selection in UpdateAccountDisplay, so the resulting
        /// SelectedIndexChanged updates Account without raising AccountLinkChanged again and
        /// bouncing the change between linked windows.
        /// </summary>
        protected bool IgnnoreCMBLinkChange = false;
        /// <summary>
        /// 0/1 guard swapped with Interlocked.Exchange; while it is 1, further PopulateAccounts
        /// requests are dropped until _populateAccounts clears it after emptying the combo.
        /// </summary>
        private long inPopulateAccounts = 0L;

        /// <summary>
        /// Should we turn off the price peg, until after the user changes 
        /// we leave the layout. At that time, the paused feature will be turned
        /// off
        /// This is controlled by on the layout object,
        /// Value MUST be saved on the layout objects
        /// </summary>
        public bool paused_TurnOFFPricePeg { get; set; } = false;


        /// <summary>
        /// What type of update do we need to do, if we miss any updates
        /// This is controlled by on the layout object,
        /// Value MUST be saved on the layout objects
        /// </summary>
        public OrderUpdateType paused_UpdateType { get; set; } = OrderUpdateType.None;

        /// <summary>
        /// Are we currently pause the layout of the ticket
        /// </summary>
        protected long _pauseLayoutCount = 0;

        /// <summary>
        /// Did we miss any layouts
        /// </summary>
        long _missedLayoutCount = 0;

        /// <summary>
        /// Action filter stored by TRADE_CancelAll for _cancelAll, which may run later as the
        /// authorization callback; an order matches when its Action shares any flag with this
        /// value.
        /// </summary>
        protected internal OrderAction _cancelAllAction = OrderAction.None;

        /// <summary>
        /// UTC ticks before which the invalid-symbol check keeps waiting; each
        /// CheckPositionsInvalidSymbols call pushes it 2 seconds ahead, so a burst of calls keeps
        /// postponing the check.
        /// </summary>
        private long _lastCheckInvalidSymbolsStart = 0L;
        /// <summary>
        /// 1 while a check task runs. CompareExchange lets only one such task exist per window, and
        /// the task's finally block resets it to 0.
        /// </summary>
        private int _inCheckInvalidSymbols = 0;

        /// <summary>
        /// Was the window loaded with a layout
        /// </summary>
        /// <param name="_layout"></param>
        public TradeWindowBase(MTLayoutBase _layout) : base(_layout)
        {
            CanBeLocked = true;
            InitializeComponent();

            // In design mode only the controls are built; no settings events are hooked and no
            // account work runs.
            if (DesignTimeHelper.IsInDesignMode)
            {
                return;
            }

            // Trading windows stay on top. Whether they get their own taskbar icon follows a
            // setting, which MTSettings_WindowManagementChanged keeps in step afterwards.
            OnTop = true;
            MTShowInTaskbar = MTSettings.SeparateIconForTradingWindowsGET;

            // These static subscriptions keep the window referenced from MTSettings and
            // TradingAuthPrompt. OnFormClosed removes each of them, so any subscription added here
            // needs a matching removal there.
            MTSettings.WindowManagementChanged += MTSettings_WindowManagementChanged;
            MTSettings.TradeSettingsChanged += MTSettings_TradeSettingsChanged;

            // The ribbon height sets the panel's top offset, so the panel is laid out again
            // whenever the ribbon resizes.
            Ribbon.SizeChanged += Ribbon_SizeChanged;

            UpdatePanelSize();

            if (!DesignTimeHelper.IsInDesignMode)
            {
                MTSettings.TradeSites.ValueChanged += TradeSites_ValueChanged;
                // AccountLinkChanged is static, so every window receives every other window's
                // account switches and filters them in TradeWindow_AccountLinkChanged.
                AccountLinkChanged += TradeWindow_AccountLinkChanged;
            }

            ShowResetToDefaultMenu = true;

            TradingAuthPrompt.TradingAuthChanged += TradingAuthPrompt_TradingAuthChanged;
            // Replaces the designer's fixed text with the translated label for the pressed
            // (linked) default.
            ribBtAccountSync.Text = MTTranslate.Main.GetMiscString("ACCT_LINKED", "Linked");

        }

        /// <summary>
        /// Opens a trading window of the given type for an account key on its own UI thread, or
        /// brings an existing registered window forward. It returns false only when the type does
        /// not derive from TradeWindowBase. Every other path returns true, including when creation
        /// later fails inside the thread; those errors are reported or rethrown there, depending on
        /// CatchThreadExceptions.
        /// </summary>
        public static bool CreateInThread(Type type, string AccountKey = null, bool newInstance = false, Form owner = null,
            MTLayoutTradeBase layout = null, bool synced = false, bool CatchThreadExceptions = true)
        {
            MTLayoutTradeBase localLayout = layout;
            if (localLayout != null)
            {
                // Repairs a trade layout that has no account key. A symbol containing a colon is
                // taken as the key, since keys have the form SiteID:AccountID; for example, a
                // StrSymbol of "SITE:ACC1" becomes the AccountKey. The symbol is cleared in either
                // case.
                if (String.IsNullOrWhiteSpace(localLayout.AccountKey) && localLayout.ClassType.Contains("Trade"))
                {
                    if (localLayout.StrSymbol?.Contains(":") ?? false)
                        localLayout.AccountKey = localLayout.StrSymbol;

                    localLayout.Symbol = null;
                }
            }

            synced = false;
            if (!type.IsSubclassOf(typeof(TradeWindowBase)))
                return false;

            bool isParamFromLayout = (localLayout != null);

            int _instanceID = 0;

            // Without a caller layout, a stored window setting for this type and account is
            // reused. Failing that, the type's default stored layout is cloned, wrapped in a new
            // MTLayoutTradeBase if the clone is not one. It is given no symbol link color and the
            // next free instance number for the account.
            if (localLayout == null)
            {
                string storedID = MTSettings.GetNextAvailableFormSettingsByAccountKey(type, AccountKey);
                localLayout = MTSettings.GetWindowSettings(storedID) as MTLayoutTradeBase;
                if (localLayout == null)
                {
                    localLayout = MTSettings.StoredWindows[GenerateDefaultStoredID(type)].DeepClone() as MTLayoutTradeBase;
                    if (localLayout == null)
                        localLayout = new MTLayoutTradeBase(MTSettings.StoredWindows[GenerateDefaultStoredID(type)].DeepClone());

                    localLayout.SymbolLinkColor = MTLinkColor.None;
                    _instanceID = RegWin.MTManagedWindow.RegWinManager.GetRegWindowsNextInstanceByAccountKey(type, string.IsNullOrWhiteSpace(AccountKey) ? (string)null : AccountKey);
                    localLayout.InstanceID = _instanceID;
                }
                else
                {
                    _instanceID = localLayout.InstanceID;
                }

                // The requested account key, null included, replaces whatever the stored layout
                // held.
                localLayout.AccountKey = AccountKey;
            }
            else
            {
                // With a caller layout, the layout's key and instance ID override the AccountKey
                // argument.
                AccountKey = localLayout.AccountKey;
                _instanceID = localLayout.InstanceID;
            }

            // if this type doesn't allow multiple instance then we should activate the existing window rather than create a new one.
            if (GetAllowMultipleInstances(type) && newInstance)
            {
                // For types that allow several instances, when newInstance is set, only a window
                // with the same type, key and instance ID is reused. It is updated and raised only
                // when a layout was passed and it is a TradeWindowBase; otherwise a new window is
                // created.
                RegWindowRec existingWin = MTManagedWindow.RegWinManager.GetRegWindowExistingByAccountKey(type, AccountKey, _instanceID);
                if (existingWin != null)
                {
                    if (PRIRONOR.Util.MTLogging.Level(10))
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("TradeWindowBase.CreateInThread - USING EXISTING: type={0}, WinID={1}, AccountKey={2}, InstanceID={3}",
                                existingWin.Type, existingWin.WinID, existingWin.Symbol, existingWin.InstanceID), "~INF~");
                    }
                    // if called directly from a layout, then dont need to do another invoke
                    if (layout != null && existingWin.Win is TradeWindowBase)
                    {
                        // Send blocks until the window's own thread has applied the layout. The
                        // Post that restores and raises the window is queued afterwards on that
                        // thread, and the caller does not wait for it.
                        existingWin.Context.Send(a =>
                        {
                            (existingWin.Win as MTContentWindow).LayoutParams = localLayout;
                        }, null);

                        existingWin.Context.Post(a =>
                         {
                             if (existingWin.Win.WindowState == FormWindowState.Minimized)
                                 existingWin.Win.WindowState = FormWindowState.Normal;

                             existingWin.Win.BringToFront(true);
                             MTSettings.ShowWindowLocator(existingWin.Win);
                         }, null);
                        return true;
                    }
                }
            }
            else
            {
                // Otherwise any registered window of this type for the key is reused, and this
                // call returns true. Its layout is replaced only when the caller passed one.
                RegWindowRec existingWin = MTManagedWindow.RegWinManager.GetRegWindowExistingByAccountKey(type, AccountKey);
                if (existingWin != null)
                {
                    if (PRIRONOR.Util.MTLogging.Level(10))
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("TradeWindowBase.CreateInThread - USING EXISTING: type={0}, WinID={1}, Symbol={2}, InstanceID={3}",
                                existingWin.Type, existingWin.WinID, existingWin.Symbol, existingWin.InstanceID), "~INF~");
                    }
                    // if called directly from a layout, then dont need to do another invoke
                    if (isParamFromLayout && existingWin.Win is MTContentWindow)
                    {
                        (existingWin.Win as MTContentWindow).UISend(a =>
                        {
                            (existingWin.Win as MTContentWindow).LayoutParams = localLayout;
                        }, null);
                    }

                    // Restoring a minimized window, raising it and showing the locator all run
                    // later on the window's own thread.
                    existingWin.Context.Post(a =>
                     {
                         if (existingWin.Win.WindowState == FormWindowState.Minimized)
                             existingWin.Win.WindowState = FormWindowState.Normal;

                         existingWin.Win.BringToFront(true);
                         MTSettings.ShowWindowLocator(existingWin.Win);
                     }, null);
                    return true;
                }
            }

            // Every branch above either assigns a layout or returns, so a layout is present here.
            System.Diagnostics.Debug.Assert(localLayout != null, "CreateInThread - LAYOUT cannot be null by this point");

            if (synced)
            {
                MTManagedWindow._startupEvent.WaitOne();
                MTManagedWindow._startupEvent.Reset();
            }

            if (PRIRONOR.Util.MTLogging.Level(10))
            {
                System.Diagnostics.Trace.WriteLine(String.Format("TradeWindowBase.CreateInThread - CREATING NEW: type={0}, AccountKey={1}",
                                type, AccountKey), "~INF~");
            }

            // Runs on the window's UI thread, either a new one or a shared one. It builds the
            // window under WinStartupLock, shows it, and pumps messages until the thread exits.
            ThreadStart start = () =>
            {
                TradeWindowBase w = null;
                try
                {
                    // Visual styles and the text-rendering default are set before any control is
                    // created on this thread; WinForms requires SetCompatibleTextRenderingDefault
                    // to come before the first window.
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    // WinStartupLock serializes window construction across threads. The failure
                    // branch below exits it before throwing, and the catch block releases it if it
                    // is still held.
                    Monitor.Enter(MTManagedWindow.WinStartupLock);
                    w = Activator.CreateInstance(type, new object[] { localLayout }) as TradeWindowBase;
                    if (w != null)
                    {
                        if (localLayout == null)
                        {
                            w.AccountKey = AccountKey;
                            w.InstanceID = RegWin.MTManagedWindow.RegWinManager.GetRegWindowsNextInstance(type, AccountKey);
                        }
                        else if (!w.InitSetParamsDone)
                        {
                            w.LayoutParams = localLayout;
                        }

                        w._syncStartup = synced;
                        // Cross-thread call checks are suspended only around Show(owner), where
                        // the owner may belong to another UI thread, and are restored right after.
                        WinAPI.CheckForIllegalCrossThreadCalls = false;
                        w.Show(owner);
                        WinAPI.CheckForIllegalCrossThreadCalls = true;

                        w.FormClosed += (sender2, e2) => w.OnThreadExit();   // after OnFormClosed: leaving the thread disposes the window

                        // Blocks while it runs this thread's message loop for the window.
                        UIThreadSyncContext.Run(w);
                    }
                    else
                    {
                        // Releases the lock before throwing; the catch below checks IsEntered, so
                        // it does not try to exit a second time.
                        try { Monitor.Exit(MTManagedWindow.WinStartupLock); } catch (Exception) { }
                        var ex = new ApplicationException(String.Format("Unable to create new {0} instance", type));
                        ex.Source = "TradeWindowBase.CreateInThread";
                        throw ex;
                    }
                }
                catch (ThreadAbortException ex1)
                {
                    var err = new MTErrorObj(
                        MTErrorObj.ErrorTypes.Error,
                        MTErrorObj.Severities.High,
                        MTErrorObj.Actions.ShowToUser,
                        null, null, ex1,
                        String.Format("TradeWindowBase.CreateInThread: type={0} ABORT", type)
                    );
                }
                catch (Exception ex)
                {
                    // Monitor.Exit throws on a thread that does not hold the lock, so ownership is
                    // checked first.
                    if (Monitor.IsEntered(MTManagedWindow.WinStartupLock))
                    {
                        try { Monitor.Exit(MTManagedWindow.WinStartupLock); } catch (Exception) { }
                    }

                    // Either reports the error to the user and the log, or rethrows it on this
                    // thread with its original stack trace through ExceptionDispatchInfo.
                    if (CatchThreadExceptions)
                    {
                        var err = new MTErrorObj(
                            MTErrorObj.ErrorTypes.Error,
                            MTErrorObj.Severities.High,
                            MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
                            null, null, ex,
                            String.Format("TradeWindowBase.CreateInThread: type={0}", type)
                        );
                        MTError.AddError(err);
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("TradeWindowBase.CreateInThread - Exception unhandled: {0}", MiscUtil.CleanStackTrace(ex)), "~ERR~");
                        var ewi = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                        ewi.Throw();
                    }
                }
            };
            // If a shared UI thread accepts the start routine, the window runs there and no new
            // thread is made.
            if (UIThreadSyncContext.RunShared(start)) return true;

            // WinForms windows need an STA thread. The thread name combines type, key and instance
            // number for diagnostics, and its priority comes from settings.
            Thread newThread = new Thread(start);
            newThread.SetApartmentState(ApartmentState.STA);
            if (newThread.Name == null)
                newThread.Name = $"{type.ToString()} : {AccountKey}/{_instanceID} ";
            newThread.Priority = MTSettings.WinThreadPriority;
            newThread.Start();

            return true;
        }

        /// <summary>
        /// Indicates whether the associated trading site is a crypto site.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsCryptoSite { get; private set; }


        /// <summary>
        /// Backing field. The getter returns null for it while TradingEnabled is false, but the
        /// field keeps its value.
        /// </summary>
        TradeAccount _account = null;

        /// <summary>
        /// The trading account for this window.  Changing the account also changes the AccountKey.
        /// This represents a combination of the trading SiteID and broker AccountID.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual TradeAccount Account
        {
            get
            {
                // With trading disabled, callers see no account, so code that tests Account for
                // null treats the window as non-trading even when an account was set.
                if (!this.TradingEnabled)
                    return null;

                return _account;
            }

            // Order matters. OnAccountChanging still sees the old AccountKey, which it compares
            // against and whose data it stops. The field and key are updated and the caption
            // refreshed, and only then does OnAccountChanged start the new key. Assigning the same
            // account again skips both notifications but still rewrites AccountKey and the
            // caption.
            protected set
            {
                TradeAccount oldAccount = _account;
                if (oldAccount != value)
                {
                    OnAccountChanging(oldAccount, value);
                }

                _account = value;

                // A null account clears AccountKey; otherwise the key mirrors the account's key.
                if (_account == null)
                    AccountKey = null;
                else
                    AccountKey = _account.AccountKey;

                SetCaption();

                if (oldAccount != value)
                    OnAccountChanged(oldAccount, value);
            }
        }

        // Provide a virtual function so children can over-ride the processing
        protected virtual bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {
            if (MTLogging.Level(10))
            {
                Trace.WriteLine("TradeWindowBase.OnAccountChanging: type=" + this.GetType().FullName + ", oldAccount=" + oldAccount?.AccountKey + ", newAccount=" + newAccount?.AccountKey +
                        ", this.AccountKey=" + AccountKey + " : count=" + MTTradeManager.Current.TradeAccountCount(AccountKey) +
                        ", SafeText=" + this.SafeText, "~INF~");
            }

            // notify any subscribed parties
            this.AccountChanging?.Invoke(this, new AccountChangedArgs(oldAccount, newAccount));

            // Before switching away from an existing account, the window settings are saved, but
            // only when the window saves settings and has finished loading.
            if (SaveSettings && IsLoaded)
            {
                if (oldAccount != null && oldAccount != newAccount)
                {
                    MTSettings.SaveFormSettings(this);
                }
            }

            // stop old account data processing
            if (newAccount != null && newAccount.AccountKey != this.AccountKey)
                MTTradeManager.Current.TradeAccountStop(this.AccountKey);

            // Returns true on every path; the Account setter ignores the result.
            return true;
        }

        /// <summary>
        /// Resolves the JSON "Account" value to an enabled account by matching its ID, key or
        /// display name, and returns that account's key, ID and display name. "Default" or a
        /// missing value gives a null key and empty ID and name. A value with no match comes back
        /// unchanged as the key, with empty ID and name.
        /// </summary>
        public void JSONPasteGetOrderAccount(JObject JSON, out string capAccountKey, out string capAccountID, out string capAccountName)
        {
            capAccountKey = JSONUtil.GetJPropertyString(JSON, "Account", "Default");
            capAccountID = "";
            capAccountName = "";


            if (capAccountKey == "Default") capAccountKey = null;
            if (!String.IsNullOrEmpty(capAccountKey))
            {
                List<TradeSettingsUser> siteList = MTSettings.TradeSites.Values.ToList();
                foreach (TradeSettingsUser site in siteList)
                {
                    foreach (TradeAccount acc in site.Accounts)
                    {
                        if (!acc.Enabled)
                            continue;
                        if (capAccountKey == acc.AccountID || capAccountKey == acc.AccountKey || capAccountKey == acc.DisplayName)
                        {
                            capAccountKey = acc.AccountKey;
                            capAccountID = acc.AccountID;
                            capAccountName = acc.DisplayName;
                            // The break leaves only the current site's account loop; the remaining
                            // sites are still scanned against the now-updated capAccountKey.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is here so that Children can override and add additional functionality, and
        /// base functionality can be preserved, like this function is called on asynchronous
        /// threads
        /// </summary>
        /// <param name="change"></param>
        /// <param name="OnlyBaseStuff">Should we skip stuff, that we don't want to repeat for BOTH order ticket and layout changes</param>
        public virtual void JSONPasteCommand(HotkeyRun Hotkey, JObject change, bool OnlyBaseStuff)
        {

            // A "Symbol" property switches the window's symbol before any account change is
            // applied.
            string capSymbol = JSONUtil.GetJPropertyString(change, "Symbol");
            if (!String.IsNullOrEmpty(capSymbol))
            {
                this.ChangeSymbol(capSymbol);
            }


            string capAccountKey = JSONUtil.GetJPropertyString(change, "Account", "");

            if (!String.IsNullOrEmpty(capAccountKey))
            {
                // Matches a combo item first by its display text, then by account key or account
                // ID. Setting SelectedIndex fires ribCmbAccount_SelectedIndexChanged, which
                // updates Account and may broadcast the link change; with no match the account
                // stays as it is.
                for (int i = 0; i < ribCmbAccount.Items.Count; ++i)
                {
                    if (ribCmbAccount.Items[i] is C1.Win.C1Ribbon.RibbonButton && ribCmbAccount.Items[i].Tag is TradeAccount)
                    {
                        if ((ribCmbAccount.Items[i] as C1.Win.C1Ribbon.RibbonButton).Text == capAccountKey)
                        {
                            ribCmbAccount.SelectedIndex = i;
                            break;
                        }
                        TradeAccount tacc = (ribCmbAccount.Items[i] as C1.Win.C1Ribbon.RibbonButton).Tag as TradeAccount;
                        if (tacc.AccountKey == capAccountKey || tacc.AccountID == capAccountKey)
                        {
                            ribCmbAccount.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }

            // A "TouchFile" path is opened (created if absent) and closed, then its last-write
            // time is set to the current UTC time; exceptions from these file calls reach the
            // caller.
            string capTouchFile = JSONUtil.GetJPropertyString(change, "TouchFile", "");
            if (!String.IsNullOrEmpty(capTouchFile))
            {
                System.IO.FileStream fs = System.IO.File.Open(capTouchFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
                fs.Close();
                fs.Dispose();
                System.IO.File.SetLastWriteTimeUtc(capTouchFile, DateTime.UtcNow);
            }

        }



        /// <summary>
        /// This is here so that Children can override and add additional functionality, and
        /// base functionality can be preserved, like this function is called on the main UI thread
        /// after we jump from the Incoming Thread which is likely to be a network thread
        /// </summary>
        /// <param name="eval"></param>
        public virtual void JSONPasteSetSystemVars(MTInterpreter eval)
        {
            // Exposes the selected account to the hotkey interpreter, with balances converted to
            // decimal. With no selection, all six variables are still set, as empty strings or 0m,
            // so each one is defined either way.
            if (ribCmbAccount.SelectedItem != null)
            {
                eval.SetVariable("Account", ribCmbAccount.SelectedItem.Text);
                // Relies on every combo item's Tag being a TradeAccount, as _populateAccounts
                // builds them.
                string key = (ribCmbAccount.SelectedItem.Tag as TradeAccount).AccountKey;
                eval.SetVariable("Broker", MTTradeManager.GetAccountIDFromKey(key));
                eval.SetVariable("AccountValue", Convert.ToDecimal(MTTradeManager.Current.GetBalanceValue(key, MTBalancesGroupFlag.AccountValue)));
                eval.SetVariable("Cash", Convert.ToDecimal(MTTradeManager.Current.GetBalanceValue(key, MTBalancesGroupFlag.CashBP)));
                eval.SetVariable("OvernightBP", Convert.ToDecimal(MTTradeManager.Current.GetBalanceValue(key, MTBalancesGroupFlag.OvernightBP)));
                eval.SetVariable("DaytradeBP", Convert.ToDecimal(MTTradeManager.Current.GetBalanceValue(key, MTBalancesGroupFlag.DaytradingBP)));
            }
            else
            {
                eval.SetVariable("Account", "");
                eval.SetVariable("Broker", "");
                eval.SetVariable("Cash", 0m);
                eval.SetVariable("AccountValue", 0m);
                eval.SetVariable("OvernightBP", 0m);
                eval.SetVariable("DaytradeBP", 0m);
            }
        }

        /// <summary>
        /// Text and hotkey ID that RedoPaste replays once trading authorization succeeds; JSONPaste
        /// stores them before it shows the prompt.
        /// </summary>
        string PasteToRedo = null;
        string PasteToRedoHotkeyID = null;

        /// <summary>
        /// Paste text after unwrapping and the TStop rewrite but before splitting. It is the text
        /// that gets replayed, and it is searched for "||key||" markers of accounts already
        /// authorized.
        /// </summary>
        protected string OrigJSONPaste = "";
        /// <summary>
        /// Set by every JSONPaste call; RedoPaste passes it back, so a replay keeps the saved-order
        /// origin.
        /// </summary>
        public bool JSONPasteWasFromSavedOrder = false;
        /// <summary>
        /// Prefix for the error strings returned by JSONPaste and handed to each HotkeyRun; it
        /// switches between hotkey and saved-order wording.
        /// </summary>
        public string sHotkeyError = "Hotkey Error";

        /// <summary>
        /// Authorization callback. It replays the stored text as a non-paste, so the password check
        /// is skipped, while the ALREADYAUTH marker inside the text removes the approved account
        /// from further prompting. Exceptions are reported rather than thrown, since this runs from
        /// the prompt.
        /// </summary>
        private void RedoPaste(bool Authenticated)
        {
            if (!Authenticated)
                return;
            try
            {
                JSONPaste(PasteToRedo, false, JSONPasteWasFromSavedOrder, PasteToRedoHotkeyID);
            }
            catch (System.ArgumentException ex1)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex1);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Remove all JSON statements that are disabled
        /// </summary>
        /// <param name="list"></param>
        private void RemoveDisabledJSONStatements(List<JObject> list)
        {
            // Walks backwards so RemoveAt does not shift items not yet visited. A statement is
            // dropped when the first object of its "Command", whether array or single object, has
            // "Disabled": true. Statements without command objects are kept.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                JObject obj = list[i];

                JToken token = obj["Command"];

                List<JObject> jObjList = new List<JObject>();

                if (token is JArray)
                {
                    foreach (JToken val in token as JArray)
                        if (val is JObject)
                            jObjList.Add(val as JObject);
                }
                else if (token is JObject)
                    jObjList.Add(token as JObject);

                if (jObjList.Count > 0 && JSONUtil.GetJPropertyBoolean(jObjList[0], "Disabled", false))
                    list.RemoveAt(i);
            }
        }

        /// <summary>
        /// Seperate each JSON statement, so we can determine better what to do with it
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<JObject> SeparateJSONStatements(List<JObject> list)
        {
            // Splits statements whose "Command" holds several objects into one statement per
            // command, each keeping the original "Vars". The list is walked from the end, and the
            // first statement with zero or one command makes the method return the original list
            // unsplit. Example: [S(3 commands)] becomes three single-command statements, but [S(3
            // commands), T(1 command)] comes back unchanged.
            try
            {
                string accKey = this.Account == null ? "NONE" : this.Account.AccountKey;
                List<JObject> outerList = new List<JObject>();
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    JObject obj = list[i];

                    JToken vars = obj["Vars"];
                    JToken token = obj["Command"];

                    List<JObject> jObjList = new List<JObject>();

                    if (token is JArray)
                    {
                        foreach (JToken val in token as JArray)
                            if (val is JObject)
                                jObjList.Add(val as JObject);
                    }
                    else if (token is JObject)
                        jObjList.Add(token as JObject);

                    if (jObjList.Count > 1)
                    {
                        for (int p = 0; p < jObjList.Count; p++)
                        {
                            JObject innerObj = new JObject();
                            if (vars != null)
                                innerObj["Vars"] = vars;
                            JArray arr = new JArray();
                            // Each command is re-parsed from its text, so every new statement
                            // holds its own object.
                            arr.Add(JSONUtil.JObjectParse(jObjList[p].ToString()));
                            innerObj["Command"] = arr;

                            outerList.Add(innerObj);
                        }
                    }
                    else
                    {
                        return list;
                    }
                }

                return outerList;
            }
            catch (Exception ex)
            {
                // On any error the input list is returned unchanged and the error is only logged.
                MTError.AddError(MTErrorObj.ErrorTypes.Error,MTErrorObj.Severities.Medium,MTErrorObj.Actions.Log,
                   "Error separating incoming JSONPASTE "+ex.Message,null,ex);

                return list;
            }
        }

        /// <summary>
        /// If "Account" property exist, separate JSON into another object, unless 
        /// each JSON are having the same account as this window.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<JObject> SeparateJSONStatementsFurther(List<JObject> list)
        {
            // Moves order and cancel commands that need their own account or symbol into separate
            // statements tagged "Separate" (account) and "SeparateSym" (symbol), so they can act
            // outside this window's own context. The last non-empty "reqID" found in any command
            // is copied onto every output statement. On error the input list is returned.
            string reqID = "";

            try
            {
                string accKey = this.Account == null ? "NONE" : this.Account.AccountKey;
                List<JObject> outerList = new List<JObject>();
                for (int p = 0; p < list.Count; p++)
                {
                    JObject obj = list[p];

                    JToken vars = obj["Vars"];
                    JToken token = obj["Command"];

                    List<JObject> jObjList = new List<JObject>();
                    if (token is JArray)
                    {
                        foreach (JToken val in token as JArray)
                            if (val is JObject)
                                jObjList.Add(val as JObject);
                    }
                    else if (token is JObject)
                        jObjList.Add(token as JObject);

                    if (jObjList.Count == 0)
                        outerList.Add(list[p]);
                    else
                    {
                        for (int i = 0; i < jObjList.Count; i++)
                        {
                            JObject innerObj = jObjList[i];

                            string tReqID = JSONUtil.GetJPropertyString(innerObj, "reqID", "");
                            if (!string.IsNullOrEmpty(tReqID))
                                reqID = tReqID;

                            // A sent order is separated when it is not a drop, with a "Default"
                            // account replaced by this window's key, or when it is a drop naming
                            // another account. A sent drop naming this window's own account, or no
                            // account, stays. Any order with an explicit symbol is separated as
                            // well. Example: {"Send":"true"} without Drop becomes Separate = this
                            // window's key.
                            if (innerObj.ContainsKey("Order"))
                            {
                                JObject jOrder = (JObject)innerObj["Order"];

                                string currSend = JSONUtil.GetJPropertyString(jOrder, "Send", "false");
                                bool currDrop = JSONUtil.GetJPropertyBoolean(jOrder, "Drop", false);
                                string currSymbol = JSONUtil.GetJPropertyString(jOrder, "Symbol", "Default");
                                string currAccount = JSONUtil.GetJPropertyString(jOrder, "Account", "Default");

                                bool isSeparated = false;

                                if (currSend != "false")
                                {
                                    if (jOrder.ContainsKey("Account") || !currDrop)
                                    {
                                        if (!currDrop && currAccount == "Default")
                                            currAccount = accKey;

                                        if (!currDrop || currAccount != accKey)
                                        {
                                            isSeparated = true;
                                        }
                                    }
                                }

                                if (!isSeparated)
                                {
                                    if (currSymbol != "Default")
                                        isSeparated = true;
                                }

                                if (isSeparated)
                                {
                                    JObject newOuterObj = new JObject();
                                    newOuterObj["Separate"] = currAccount;
                                    newOuterObj["SeparateSym"] = currSymbol;
                                    if (vars != null)
                                        newOuterObj["Vars"] = vars;
                                    JArray newArr = new JArray();
                                    newArr.Add(innerObj);
                                    newOuterObj["Command"] = newArr;
                                    outerList.Add(newOuterObj);
                                    jObjList.RemoveAt(i);
                                }
                                if (jObjList.Count > 0)
                                    outerList.Add(list[p]);
                            }
                            else if (innerObj.ContainsKey("Cancel"))
                            {
                                JObject jCancel = (JObject)innerObj["Cancel"];
                                string currCancelOpen = JSONUtil.GetJPropertyString(jCancel, "Open", "");
                                string currCancelUnsent = JSONUtil.GetJPropertyString(jCancel, "Unsent", "");

                                // Cancels of open orders in one of these scopes become a separate
                                // statement for the cancel's account, defaulting to this window's
                                // key, with "Unsent" forced to "None" so the copy handles only
                                // open orders. When unsent orders should also be cancelled on this
                                // window's own account, the original statement is kept with "Open"
                                // set to "None".
                                if (currCancelOpen == "LastOpen" || currCancelOpen == "All" || currCancelOpen == "Buys" || currCancelOpen == "Sells" || currCancelOpen == "AllSymbols")
                                {
                                    string currCancelAccount = JSONUtil.GetJPropertyString(jCancel, "Account", accKey);

                                    JObject newOuterObj = new JObject();
                                    newOuterObj["Separate"] = currCancelAccount;
                                    newOuterObj["Vars"] = vars;
                                    JArray newArr = new JArray();
                                    // Works on a re-parsed copy, so setting Unsent here leaves the
                                    // original command as it was for the branch below.
                                    JObject k = JSONUtil.JObjectParse(innerObj.ToString());
                                    ((JObject)k["Cancel"])["Unsent"] = "None";
                                    newArr.Add(k);
                                    newOuterObj["Command"] = newArr;
                                    outerList.Add(newOuterObj);

                                    if (currCancelUnsent != "None" && currCancelAccount == accKey)
                                    {
                                        jCancel["Open"] = "None";
                                        outerList.Add(list[p]);
                                    }
                                }
                                else
                                    outerList.Add(list[p]);
                            }
                            else
                                outerList.Add(list[p]);
                        }
                    }
                }

                // Applies the last non-empty reqID to every output statement, including statements
                // passed through unchanged.
                if (outerList != null)
                {
                    for (int i = 0; i < outerList.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(reqID))
                            outerList[i]["reqID"] = reqID;
                    }
                }

                return outerList;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                             "Error further separating incoming JSONPASTE "+ex.Message, null, ex);
                return list;
            }
        }

        /// <summary>
        /// Lists the distinct account keys the commands would act on, in first-seen order. A
        /// top-level "Account" command changes the current key for later commands. Sent orders,
        /// sent flattens and cancels with Open other than "None" add their account: "Default" or an
        /// absent value means the current key, and a symbol's link-group account overrides both.
        /// Without a window account the current key starts as "-".
        /// </summary>
        public List<string> GetAccounts(List<JObject> Command)
        {
            List<string> ActionAccounts = new List<string>();
            string accKey = "";

            if (this.Account != null)
                accKey = this.Account.AccountKey;
            else
                accKey = "-";

            // Example: with window key K, [{"Account":"A"}, {"Order":{"Send":"true"}}] gives
            // ["A"], provided the link-group lookup for "Default" returns nothing, because the
            // first command moved the current key to A.
            for (int i = 0; i < Command.Count; i++)
            {
                JObject z = Command[i];
                if (z.ContainsKey("Account"))
                {
                    string tAcc = JSONUtil.GetJPropertyString(z, "Account", accKey);
                    if (tAcc != "Default")
                        accKey = tAcc;
                }
                else if (z.ContainsKey("Order"))
                {
                    JObject o = z["Order"] as JObject;
                    // Send defaults to empty here, so an order without "Send" counts as sent.
                    // SeparateJSONStatementsFurther, by contrast, treats a missing Send as
                    // "false".
                    if (JSONUtil.GetJPropertyString(o, "Send", "") != "false")
                    {
                        string tAcc = JSONUtil.GetJPropertyString(o, "Account", accKey);
                        if (tAcc == "Default")
                            tAcc = accKey;
                        string tSym = JSONUtil.GetJPropertyString(o, "Symbol", "Default");
                        string acc = HotkeyRun.GetLinkGroupAccount(tSym);
                        if (!string.IsNullOrEmpty(acc))
                            tAcc = acc;
                        if (!String.IsNullOrEmpty(tAcc) && !ActionAccounts.Contains(tAcc))
                            ActionAccounts.Add(tAcc);
                    }
                }
                else if (z.ContainsKey("Flatten"))
                {
                    JObject o = z["Flatten"] as JObject;
                    if (JSONUtil.GetJPropertyString(o, "Send", "") != "false")
                    {
                        string tAcc = JSONUtil.GetJPropertyString(o, "Account", accKey);
                        if (tAcc == "Default")
                            tAcc = accKey;
                        string tSym = JSONUtil.GetJPropertyString(o, "Symbol", "Default");
                        string acc = HotkeyRun.GetLinkGroupAccount(tSym);
                        if (!string.IsNullOrEmpty(acc))
                            tAcc = acc;
                        if (!String.IsNullOrEmpty(tAcc) && !ActionAccounts.Contains(tAcc))
                            ActionAccounts.Add(tAcc);
                    }
                }
                else if (z.ContainsKey("Cancel"))
                {
                    JObject o = z["Cancel"] as JObject;
                    // Open defaults to empty, so a cancel without "Open" still contributes its
                    // account.
                    if (JSONUtil.GetJPropertyString(o, "Open", "") != "None")
                    {
                        string tAcc = JSONUtil.GetJPropertyString(o, "Account", accKey);
                        if (tAcc == "Default")
                            tAcc = accKey;
                        string tSym = JSONUtil.GetJPropertyString(o, "Symbol", "Default");
                        string acc = HotkeyRun.GetLinkGroupAccount(tSym);
                        if (!string.IsNullOrEmpty(acc))
                            tAcc = acc;
                        if (!String.IsNullOrEmpty(tAcc) && !ActionAccounts.Contains(tAcc))
                            ActionAccounts.Add(tAcc);
                    }
                }
            }
            return ActionAccounts;
        }

        /// <summary>
        /// This is not a virtual function, the children should over-ride ProcessJSONPaste instead,
        /// this function does some operations on the string and can Catch Exceptions to stop the entire 
        /// Incoming thread from stopping
        /// </summary>
        /// <param name="strPaste"></param>
        /// <returns>null if no error, or string of error description</returns>
        public virtual string JSONPaste(string strPaste, bool isPaste = false, bool isSavedOrder = false, string hotkeyID = null)
        {
            // Entry point for hotkeys, saved orders and clipboard pastes. It returns null on
            // success, and an empty string when the window is closed, access is refused, or an
            // authorization prompt takes over. Otherwise it returns an error text. Statements are
            // parsed, split, filtered and authorized on the calling thread, then executed on a
            // background task whose outcome does not affect the return value.
            string errorString = null;

            // A closed or disposed window returns empty text rather than null.
            if (IsClosed || IsDisposed)
                return "";

            if (MTLogging.Level(10))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("JSONPASTE incoming: hotkeyID={0}, isPaste={1}, isSavedOrder={2}, for: WinID={3} InstanceID={4} StrSymbol={5} {6}\r\n\t{7}\r\nSTACK TRACE\r\n{8}",
                    hotkeyID, isPaste, isSavedOrder, this.WinID, this.InstanceID, this.StrSymbol, this.SafeText, isPaste ? "(paste content hidden)" : strPaste, MiscUtil.GetStackTrace(5)));
            }

            // These fields are per window and are overwritten by each call; RedoPaste later reads
            // JSONPasteWasFromSavedOrder back.
            if (isSavedOrder)
            {
                JSONPasteWasFromSavedOrder = true;
                sHotkeyError = "Saved Order Error";
            }
            else
            {
                JSONPasteWasFromSavedOrder = false;
                sHotkeyError = "Hotkey Error";
            }
            // When the app account restricts them, saved orders and non-paste hotkeys get an
            // access prompt; declining returns empty text before anything is parsed.
            if (isSavedOrder && !MTSettings.ACCOUNT_AllowSavedOrders)
            {
                if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.RestrictAuthF_ACC_NoSavedOrders, null, null, false, true))
                    return "";
            }
            if (!isSavedOrder && !isPaste && MTSettings.ACCOUNT_RestrictHotkeys)
            {
                if (!MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.RestrictAuthF_ACC_NoHotkeys, null, null, false, true))
                    return "";
            }

            try
            {
                try
                {
                    // The text is first parsed as an object and, if that gives null, as an array.
                    // Pastes must carry a "Pwd" matching the current account password; objects
                    // skip this check in a dev environment, while arrays check every element. A
                    // wrong password waits one second before returning the error.
                    JObject test = JSONUtil.JObjectParse(strPaste);
                    if (test != null)
                    {
                        if (isPaste && !MTSettings.IsDevEnvironment)
                        {
                            string pwd = JSONUtil.GetJPropertyString(test, "Pwd", null);
                            if (!MTSettings.AppAccount.ValidateCurrentPassword(pwd))
                            {
                                Thread.Sleep(1000);
                                return "PASTE Error : Invalid Password";
                            }

                            TradingAuthPrompt.LastPastePwd = DateTime.Now;
                        }

                        // An object whose "JSON" property is an object or array is unwrapped, and
                        // that inner value becomes the text processed below.
                        if (test["JSON"] != null)
                        {
                            JToken jt = test["JSON"];
                            if (jt is JObject || jt is JArray)
                            {
                                strPaste = jt.ToString();
                            }
                        }
                    }
                    else
                    {
                        JArray arr = JArray.Parse(strPaste);
                        foreach (JObject jObj in arr)
                        {
                            string pwd = JSONUtil.GetJPropertyString(jObj, "Pwd", null);

                            if (isPaste)
                            {
                                if (!MTSettings.AppAccount.ValidateCurrentPassword(pwd))
                                {
                                    Thread.Sleep(1000);
                                    return "PASTE Error : Invalid Password";
                                }
                                TradingAuthPrompt.LastPastePwd = DateTime.Now;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse failures are returned with the error prefix, except the message "Order
                    // quantity of 0", after which processing continues.
                    if (ex.Message != "Order quantity of 0")
                    {
                        return sHotkeyError + ": " + ex.Message;
                    }
                }

                // Reformats the JSON and renames order type TStop to TStopDLR. The match relies on
                // the indented form Newtonsoft's ToString produces, "OrderType": "TStop". Any
                // failure leaves the text as it was.
                try
                {
                    // Turn order type value from TStop to TStopDLR to make output JSON compatible if user change order type
                    if (strPaste.StartsWith("["))
                        strPaste = JSONUtil.JArrayParse(strPaste).ToString().ReplaceAll("\"OrderType\": \"TStop\"", "\"OrderType\": \"TStopDLR\"");
                    else if (strPaste.StartsWith("{"))
                        strPaste = JSONUtil.JObjectParse(strPaste).ToString().ReplaceAll("\"OrderType\": \"TStop\"", "\"OrderType\": \"TStopDLR\"");

                }
                catch (Exception ex2) { }

                OrigJSONPaste = strPaste;
                // Pending edits in the ticket control are accepted before commands run, both in
                // the trade ticket window and in the level II window's embedded ticket.
                if (this is TradeTicketWindow)
                {
                    TradeTicketWindow win2 = this as TradeTicketWindow;
                    if (win2.CurrentUC != null)
                    {
                        if (win2.CurrentUC is TradeTicketUC)
                            (win2.CurrentUC as TradeTicketUC).AcceptAllChange();
                        else if (win2.CurrentUC is TradeTicketCompactUC)
                            (win2.CurrentUC as TradeTicketCompactUC).AcceptAllChange();
                    }
                }
                else if (this is LevelIIWindow)
                {
                    LevelIIWindow win2 = this as LevelIIWindow;
                    if (win2.TradeUC != null)
                    {
                        if (win2.TradeUC is TradeTicketUC)
                            (win2.TradeUC as TradeTicketUC).AcceptAllChange();
                        else if (win2.TradeUC is TradeTicketCompactUC)
                            (win2.TradeUC as TradeTicketCompactUC).AcceptAllChange();
                    }
                }

                try
                {
                    List<JObject> jsonList = new List<JObject>();

                    // An array is split into its object elements. Otherwise, consecutive top-level
                    // objects separated by whitespace or commas are read one at a time with
                    // ReadToJSONEnd. Text starting with neither bracket gives an empty list, which
                    // ends with the all-disabled message below.
                    if (strPaste.StartsWith("["))
                    {
                        try
                        {
                            JArray json = JArray.Parse(strPaste);
                            foreach (JToken jt in json)
                                if (jt is JObject)
                                    jsonList.Add(jt as JObject);
                        }
                        catch (Exception ex1)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
                                $"JSONPASTE exception 1  for: WinID={this.WinID} InstanceID={this.InstanceID} StrSymbol={this.StrSymbol} ", null, ex1);

                            return sHotkeyError + ": " + ex1.Message;
                        }
                    }
                    else
                    {
                        while (strPaste.StartsWith("{"))
                        {
                            string s = JSONUtil.ReadToJSONEnd(strPaste);
                            strPaste = strPaste.Remove(0, s.Length).Trim(' ', '\t', '\r', '\n', ',');

                            JObject jobj = JSONUtil.JObjectParse(s);
                            jsonList.Add(jobj);
                        }
                    }

                    // Statements carrying "EchoTo" record their echo settings before any
                    // splitting.
                    for (int i = 0; i < jsonList.Count; i++)
                    {
                        if (jsonList[i].ContainsKey("EchoTo"))
                        {
                            RecordEchoParams(jsonList[i]);
                        }
                    }

                    // Splitting per command comes first, so the disabled check then applies to
                    // single commands. When splitting was skipped, only the first command of each
                    // statement decides. Account and symbol separation runs last, on the commands
                    // that remain.
                    jsonList = SeparateJSONStatements(jsonList);
                    RemoveDisabledJSONStatements(jsonList);
                    jsonList = SeparateJSONStatementsFurther(jsonList);

                    if (jsonList.Count == 0)
                        return "All actions are disabled in the hotkey";

                    foreach (JObject jObj in jsonList)
                    {
                        try
                        {
                            JObject Order = (JObject)((JObject)jObj["Command"])["Order"];
                            if (Order != null)
                            {
                                Order["FromPaste"] = isPaste;
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // When authorization is required, all commands are flattened to find the
                    // accounts they touch. On a chart window, a "-" account (no window account)
                    // stops with a message. Accounts that need no prompt, or whose "||key||"
                    // marker is already in the text, are removed from the list.
                    if (MTSettings.TradingAuthFreq != SecurityAuthFreq.Never)
                    {
                        List<JObject> cmd = new List<JObject>();
                        foreach (JObject jObj in jsonList)
                        {
                            JToken token = jObj["Command"];

                            if (token is JArray)
                            {
                                foreach (JToken val in token as JArray)
                                    if (val is JObject)
                                        cmd.Add(val as JObject);
                            }
                            else if (token is JObject)
                                cmd.Add(token as JObject);
                        }
                        List<string> Accounts = GetAccounts(cmd);
                        if (Accounts.Count > 0 && this is ChartWindow)
                        {
                            if (Accounts.Contains("-"))
                            {
                                return "Trading needs to be enabled on the Chart window to execute this Hotkey.";
                            }
                        }
                        for (int i = Accounts.Count - 1; i >= 0; --i)
                        {
                            TradeAccount ta = MTSettings.GetTradeAccountByKey(Accounts[i]);
                            if (!TradingAuthPrompt.NeedsPrompt(ta) || OrigJSONPaste.Contains("||" + Accounts[i] + "||"))
                                Accounts.RemoveAt(i);
                        }



                        // For a non-paste, the first account still needing authorization gets
                        // "||key||" appended to ALREADYAUTH in the top-level object or first array
                        // element, and the prompt is shown. Each RedoPaste replay then clears one
                        // more account. Example: accounts A and B first give "||A||"; after A is
                        // approved the replay adds "||B||", making "||A||||B||".
                        PasteToRedoHotkeyID = hotkeyID;

                        if (!isPaste && Accounts.Count > 0)
                        {
                            PasteToRedo = OrigJSONPaste;
                            PasteToRedoHotkeyID = hotkeyID;

                            TradeAccount ta = MTSettings.GetTradeAccountByKey(Accounts[0]);

                            JObject t2 = null;
                            try
                            {
                                t2 = JSONUtil.JObjectParse(OrigJSONPaste);
                            }
                            catch
                            {
                            }

                            if (t2 != null && t2 != null)
                            {
                                string already = JSONUtil.GetJPropertyString(t2, "ALREADYAUTH", "");
                                already += "||" + Accounts[0] + "||";
                                t2["ALREADYAUTH"] = already;
                                PasteToRedo = t2.ToString();
                            }
                            else
                            {
                                JArray jArr = JArray.Parse(OrigJSONPaste);
                                if (jArr != null)
                                {
                                    JObject jObj = (JObject)jArr[0];
                                    string already = JSONUtil.GetJPropertyString(jObj, "ALREADYAUTH", "");
                                    already += "||" + Accounts[0] + "||";
                                    jObj["ALREADYAUTH"] = already;
                                    PasteToRedo = jArr.ToString();
                                }
                            }

                            TradingAuthPrompt.ShowTradeAuth(this, ta, RedoPaste);
                            return "";
                        }
                    }

                    List<HotkeyRun> Runs = new List<HotkeyRun>();
                    foreach (JObject t2 in jsonList)
                    {
                        bool HasCancel = false;
                        // In an account view, a cancel with Open "All" becomes one run per
                        // distinct symbol among the account's open cancelable orders, each bound
                        // to this account and symbol. With no such orders, HasCancel stays false
                        // and the statement runs unchanged below.
                        if (this is TradeAccountView)
                        {
                            JToken token = t2["Command"];
                            if (token != null && token is JArray && ((token as JArray)[0] as JObject).ContainsKey("Cancel"))
                            {
                                JToken token2 = ((token as JArray)[0] as JObject)["Cancel"];
                                string open = (string)t2["Command"][0]["Cancel"]["Open"];
                                if (open == "All")
                                {
                                    List<MTTradeTransaction> Orders = MTTradeManager.Current.GetTransactions(AccountKey)?.Items.FindAll(X => X.IsOpen && X.Cancelable);
                                    List<string> CancelledSymbols = new List<string>();
                                    foreach (MTTradeTransaction h in Orders)
                                    {
                                        if (!CancelledSymbols.Contains(h.Symbol))
                                        {
                                            CancelledSymbols.Add(h.Symbol);
                                            JObject x = new JObject(t2);
                                            x["Command"][0]["Cancel"]["Symbol"] = h.Symbol;
                                            x["Command"][0]["Cancel"]["Account"] = AccountKey;
                                            x["Separate"] = AccountKey;
                                            x["SeparateSym"] = h.Symbol;
                                            HasCancel = true;

                                            HotkeyRun run1 = new HotkeyRun(this, x);
                                            run1.hotkeyID = hotkeyID;
                                            run1.sHotkeyErrorPre = sHotkeyError;
                                            run1.ProcessEcho();
                                            Runs.Add(run1);
                                        }
                                    }
                                }
                            }
                            else if (token != null && token is JObject && ((token as JObject).ContainsKey("Cancel")))
                            {
                                JToken token2 = ((token as JObject))["Cancel"];
                                string open = (string)t2["Command"]["Cancel"]["Open"];
                                if (open == "All")
                                {
                                    List<MTTradeTransaction> Orders = MTTradeManager.Current.GetTransactions(AccountKey)?.Items.FindAll(X => X.IsOpen && X.Cancelable);
                                    List<string> CancelledSymbols = new List<string>();
                                    foreach (MTTradeTransaction h in Orders)
                                    {
                                        if (!CancelledSymbols.Contains(h.Symbol))
                                        {
                                            t2["Command"]["Cancel"]["Symbol"] = h.Symbol;
                                            t2["Command"]["Cancel"]["Account"] = AccountKey;
                                            t2["Separate"] = AccountKey;
                                            t2["SeparateSym"] = h.Symbol;
                                            HasCancel = true;

                                            HotkeyRun run1 = new HotkeyRun(this, t2);
                                            run1.hotkeyID = hotkeyID;
                                            run1.sHotkeyErrorPre = sHotkeyError;
                                            run1.ProcessEcho();
                                            Runs.Add(run1);
                                        }
                                    }
                                }
                            }
                        }

                        if (!HasCancel)
                        {
                            HotkeyRun run1 = new HotkeyRun(this, t2);
                            run1.hotkeyID = hotkeyID;
                            run1.sHotkeyErrorPre = sHotkeyError;
                            run1.ProcessEcho();
                            Runs.Add(run1);
                        }
                    }

                    // Runs execute one after another on a long-running task, so this method
                    // returns before any order is sent. A first command with "Delay" sleeps that
                    // many seconds (for example, 1.5 gives 1500 ms) before the next run. A
                    // non-empty key from Process names an account needing authorization; the
                    // stored paste and a prompt are then posted to the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        foreach (HotkeyRun run1 in Runs)
                        {
                            JObject t3 = run1.Statement;

                            JToken token = t3["Command"];
                            List<JObject> t2 = new List<JObject>();

                            if (token is JArray)
                            {
                                foreach (JToken token2 in token as JArray)
                                {
                                    if (token2 is JObject)
                                        t2.Add(token2 as JObject);
                                }
                            }
                            else if (token is JObject)
                                t2.Add(token as JObject);

                            if (t2.Count > 0 && t2[0].ContainsKey("Delay"))
                            {
                                double time = JSONUtil.GetJPropertyDouble(t2[0], "Delay", 0.0);
                                Thread.Sleep(Convert.ToInt32(time * 1000));
                            }
                            else
                            {
                                string acckey = run1.Process();
                                if (!String.IsNullOrEmpty(acckey))
                                {
                                    UIPost(a =>
                                    {
                                        PasteToRedo = OrigJSONPaste;
                                        PasteToRedoHotkeyID = hotkeyID;
                                        TradingAuthPrompt.ShowTradeAuth(this, MTSettings.GetTradeAccountByKey(acckey), RedoPaste);
                                    });
                                }
                            }
                        }
                    }, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions(
                         $"TradeWindowBase.JSONPaste for {GetType()} : {SafeText}");
                }

                catch (Exception ex2)
                {
                    // Errors while building the runs are logged and returned with the prefix;
                    // errors inside the task are only logged through LogExceptions.
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, "JSONPASTE exception 2",
                        null, ex2);

                    return sHotkeyError + ": " + ex2.Message;
                }

                return null;
            }
            finally
            {

            }
        }

        /// <summary>
        /// This function is here to allow custom windows to override 
        /// </summary>
        /// <param name="sError"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual void ShowHotkeyResult(string sHotkeyID, string sError, string sReqID, int duration, bool OK = false)
        {
            // Does nothing in the base; windows that display hotkey results override it.
            return;
        }

        /// <summary>
        /// Builds window-state JSON (MakeAPIJSON plus the change name and the client message) for
        /// the API, the clipboard or a window handle. Nothing is sent without a client message, and
        /// an hwnd of 0 skips the handle send.
        /// </summary>
        public void DoEchoOrWindowChange(string WhichChange, string echo, Newtonsoft.Json.Linq.JObject echoMsg, int hwnd)
        {
            // Acts on an explicit "echo", or when the configured change list is "all" or contains
            // the change name wrapped in commas, for example ",account," for an account switch.
            // The list is lower-cased before the search, but the wrapped name is not.
            if (WhichChange == "echo" || MTContentWindow.EchoTo_Change == "all" || MTContentWindow.EchoTo_Change.ToLower().Contains("," + WhichChange + ","))
            {
                if (this.IsClosed || this.IsDisposed)
                    return;

                if (echoMsg != null)
                {
                    if (echoMsg != null && echoMsg != null)
                    {
                        if (echo == "api")
                        {
                            JObject ret = MakeAPIJSON();
                            if (WhichChange != "echo")
                                ret["Change"] = WhichChange;
                            if (echoMsg != null)
                                ret["ClientMsg"] = echoMsg;
                            SendInfoToAPI(echoMsg);
                        }
                        else if (echo == "clipboard")
                        {
                            JObject ret = MakeAPIJSON();
                            if (WhichChange != "echo")
                                ret["Change"] = WhichChange;
                            if (echoMsg != null)
                                ret["ClientMsg"] = echoMsg;
                            Clipboard.SetText(ret.ToString());
                        }
                        else if (echo == "hwnd")
                        {
                            JObject ret = MakeAPIJSON();
                            if (WhichChange != "echo")
                                ret["Change"] = WhichChange;
                            if (echoMsg != null)
                                ret["ClientMsg"] = echoMsg;
                            if (hwnd != 0)
                                SendInfoToHWND(ret.ToString(), hwnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a "tradeAccount" object with site, account ID, name and key only when an account is
        /// visible, which also requires TradingEnabled.
        /// </summary>
        public override JObject MakeAPIJSON()
        {
            JObject json = base.MakeAPIJSON();

            if (this.Account != null)
            {
                JObject accountJson = new JObject();
                accountJson["tradingSite"] = (this.Account == null ? "NONE" : MTTradeManager.GetSiteIDFromKey(this.Account.AccountKey));
                accountJson["accountID"] = (this.Account == null ? "NONE" : MTTradeManager.GetAccountIDFromKey(this.Account.AccountKey));
                accountJson["accountName"] = (this.Account == null ? "NONE" : this.Account.Name);
                accountJson["accountKey"] = (this.Account == null ? "NONE" : this.Account.AccountKey);
                json["tradeAccount"] = accountJson;
            }
            return json;
        }

        /// <summary>
        /// Raised when the Account is changing.
        /// </summary>
        public event AccountChangedHandler AccountChanging;

        // Provide a virtual function so children can over-ride the processing
        protected virtual void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            // Runs after the new account is stored. It starts the trade manager for the new key
            // (null when cleared), caches whether the site supports crypto, refreshes the lock
            // icon and raises AccountChanged. It then echoes an "account" change and recolors the
            // frame from the new key's combo position.
            if (MTLogging.Level(10))
            {
                Trace.WriteLine("TradeWindowBase.OnAccountChanged: type=" + this.GetType().FullName + ", oldAccount=" + oldAccount?.AccountKey + ", newAccount=" + newAccount?.AccountKey +
                        ", SafeText=" + this.SafeText, "~INF~");
            }

            // let the trading manager start processing new account data
            MTTradeManager.Current.TradeAccountStart(newAccount?.AccountKey);

            // save site flag to improve performance
            var site = MTSettings.CurrentApp.GetSite(newAccount?.SiteID);
            this.IsCryptoSite = site?.Supports(SymbolType.Crypto) ?? false;

            UpdateTradeLockIcon();

            // notify any subscribed parties
            AccountChanged?.Invoke(this, new AccountChangedArgs(oldAccount, newAccount));
            // Both an echo change list and an echo target must be set before the account change is
            // echoed.
            if (!String.IsNullOrEmpty(MTContentWindow.EchoTo_Change) && !String.IsNullOrEmpty(MTContentWindow.EchoTo_Where))
                DoEchoOrWindowChange("account", MTContentWindow.EchoTo_Where, MTContentWindow.EchoTo_ClientMsg, MTContentWindow.EchoTo_HWND);

            // With a filled combo, a key not found there takes the color of position 0; an empty
            // combo keeps the current background.
            BorderColor = GetAccountKeyColor(newAccount?.AccountKey);
        }

        /// <summary>
        /// Raised when the Account is changed.
        /// </summary>
        public event AccountChangedHandler AccountChanged;

        /// <summary>
        /// The unique identifier containing the trading site and account.  This is represented
        /// by {SiteID}:{AccountID}
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string AccountKey { get; set; }

        /// <summary>
        /// Returns the <see cref="MTSettings.TradeSites"/> in which this window trades on.  
        /// This should agree with the <see cref="Account"/> trading site
        /// </summary>
        /// <seealso cref="Account" />
        public string TradeSiteID
        {
            // The site part of AccountKey, derived from the key rather than from the Account
            // object.
            get => MTTradeManager.GetSiteIDFromKey(this.AccountKey);
        }

        /// <summary>
        /// Returns the <see cref="MTSettings.MTSiteSettings"/> in which this window uses to get quotes etc..  
        /// This may or may not be the same as the source where you trade
        /// </summary>
        /// <seealso cref="Account" />
        public string QuoteSiteID
        {
            // Uses the account's site quote source when one is set and otherwise the trading site,
            // so quotes can come from a different site than orders.
            get => Account?.Parent?.QuoteSourceID ?? TradeSiteID;
        }

        /// <summary>
        /// Raised when the account symbol for tradewindows is changed.  This is used 
        /// to link all tradewindows to the same account.
        /// </summary>
        public static event SymbolLinkChangedEventHandler AccountLinkChanged;

        /// <summary>
        /// Used to raise the <see cref="AccountLinkChanged" /> event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="oldAccountKey"></param>
        /// <param name="newAccountKey"></param>
        public static void OnAccountLinkChanged(object sender, string oldAccountKey, string newAccountKey)
        {
            // Account keys travel as MTSymbol so the symbol link event type can be reused; a null
            // key becomes "EMPTY".
            AccountLinkChanged?.Invoke(sender, new SymbolLinkChangedArgs(new MTSymbol(oldAccountKey ?? "EMPTY"), new MTSymbol(newAccountKey ?? "EMPTY")));
        }

        #region Account symbol link handling

        private void ribBtAccountSync_PressedChanged(object sender, EventArgs e)
        {
            UpdateAccountSyncButtonText();
        }

        /// <summary>
        /// Copies the toggle state into KeepAccountLinked and switches the label between the
        /// translated linked and unlinked texts.
        /// </summary>
        private void UpdateAccountSyncButtonText()
        {
            if (this.ribBtAccountSync.Pressed)
            {
                KeepAccountLinked = true;
                this.ribBtAccountSync.Text = MTTranslate.Main.GetMiscString("ACCT_LINKED", "Linked");
            }
            else
            {
                KeepAccountLinked = false;
                this.ribBtAccountSync.Text = MTTranslate.Main.GetMiscString("ACCT_UNLINKED", "Unlinked");
            }
        }

        public virtual Control AuthPromptParent { get; set; } = null;

        /// <summary>
        /// Follows another window's switch only when this window is linked, has an account key, and
        /// currently shows the old key of that switch. Example: windows A and B both on key K, and
        /// A switches to L. B sees old key K equal to its own and selects L, while A has already
        /// moved to L and ignores its own event.
        /// </summary>
        private void TradeWindow_AccountLinkChanged(object sender, SymbolLinkChangedArgs e)
        {
            if (!(KeepAccountLinked && e.OldSymbol.Symbol == AccountKey) || String.IsNullOrWhiteSpace(AccountKey))
                return;

            UpdateAccountDisplay(e.NewSymbol.Symbol);
        }

        /// <summary>
        /// Selects the combo item for a key (by default the current AccountKey) on the UI thread,
        /// and does nothing if no item has that key. The selection fires SelectedIndexChanged,
        /// which sets Account, while IgnnoreCMBLinkChange keeps it from broadcasting the link
        /// again.
        /// </summary>
        private void UpdateAccountDisplay(string newAccountKey = null)
        {
            if (IsClosed || IsDisposed)
                return;

            if (String.IsNullOrWhiteSpace(newAccountKey))
                newAccountKey = AccountKey;

            if (String.IsNullOrWhiteSpace(newAccountKey))
                return;

            this.UIPost(a =>
            {
                if (IsClosed || IsDisposed)
                    return;

                try
                {
                    int n = -1;
                    for (int i = 0; i < ribCmbAccount.Items.Count; ++i)
                    {
                        TradeAccount acc = ribCmbAccount.Items[i].Tag as TradeAccount;
                        if (acc != null && acc.AccountKey == newAccountKey)
                        {
                            n = i;
                            break;
                        }
                    }

                    if (n < 0) return;

                    this.IgnnoreCMBLinkChange = true;
                    ribCmbAccount.SelectedIndex = n;
                    this.IgnnoreCMBLinkChange = false;
                }
                // these patterns are common when control events cause order changes, its ok.
                catch (System.InvalidOperationException ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                }
            }, null, this.PostErrorCount > 5 ? MTErrorObj.Actions.ShowToUser : MTErrorObj.Actions.Log);
        }
        #endregion

        /// <summary>
        /// Returns null in the base; windows that build orders from JSON override it.
        /// </summary>
        public virtual Order JSONPasteMakeOrderFromJSON(JObject _command)
        {
            return null;
        }

        /// <summary>
        /// Window Border Width
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int BorderWidth
        {
            get
            {
                return _borderWidth;
            }
            set
            {
                // Negative values become 0. The panel is laid out again only when the width
                // actually changes and the frame is visible.
                int v = Math.Max(0, value);
                if (v == _borderWidth)
                    return;
                _borderWidth = v;
                if (BorderShown)
                    UpdatePanelSize();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool BorderShown
        {
            get { return _borderShown; }
            set
            {
                // A true request takes effect only when the window is loaded, not closed, and
                // offers more than one account, so a single-account window shows no frame; false
                // always applies. Any change lays the panel out again.
                if (value)
                    value = IsLoaded && !IsClosed && ribCmbAccount?.Items?.Count > 1;
                if (_borderShown == value)
                    return;

                _borderShown = value;

                UpdatePanelSize();
            }
        }

        /// <summary>
        /// Window Border Color
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color BorderColor
        {
            get { return _borderColor; }
            // The color is always stored but reaches the form's BackgroundColor only once the
            // window is loaded, which is why OnLoadCompleted assigns it again. Color.Empty shows
            // the panel's own background instead, hiding the frame.
            set
            {
                _borderColor = value;
                if (!IsLoaded)
                    return;
                BackgroundColor = _borderColor;
                if (BorderColor == Color.Empty)
                    BackgroundColor = VisibleBackgroundColor;
            }
        }

        /// <summary>
        /// Non Border Background Color
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color VisibleBackgroundColor
        {
            get
            {
                // Falls back to the form's background when there is no panel.
                return panelMain == null ? base.BackgroundColor : panelMain.BackColor;
            }
            set
            {
                if (panelMain != null)
                    panelMain.BackColor = value;
            }
        }

        protected override void WndProc(ref Message msg)
        {
            // For WM_SYSCOMMAND with either of two command values, switches the frame to the
            // theme's Blue4 highlight and records the previous color and the time. If the
            // highlight is already showing, the saved color is cleared instead. Every message is
            // still passed to the base handler.
            switch (msg.Msg)
            {
                case WM_SYSCOMMAND:
                    if (msg.WParam == (IntPtr)61490)
                    {
                        if (BorderColor != MTThemes.GetColor(Theme_Color.Blue4))
                        {
                            SavedBackColor = BorderColor;
                            BorderColor = MTThemes.GetColor(Theme_Color.Blue4);
                            WndProcGot = DateTime.Now;
                        }
                        else
                            SavedBackColor = Color.Empty;
                    }
                    else if (msg.WParam == (IntPtr)61488)
                    {
                        if (BorderColor != MTThemes.GetColor(Theme_Color.Blue4))
                        {
                            SavedBackColor = BorderColor;
                            BorderColor = MTThemes.GetColor(Theme_Color.Blue4);
                            WndProcGot = DateTime.Now;
                        }
                        else
                            SavedBackColor = Color.Empty;
                    }
                    break;
            }


            base.WndProc(ref msg);
        }

        protected override void OnResizeBegin(EventArgs e)
        {
            // Skips the begin when WndProc highlighted within the last 2 seconds (20,000,000 ticks
            // of 100 ns). Otherwise it does the same save-and-highlight, but clears the saved
            // color when the highlight is already shown or the saved color already equals the
            // current one.
            if (DateTime.Now.Ticks - WndProcGot.Ticks > 20000000)
            {
                if (BorderColor != MTThemes.GetColor(Theme_Color.Blue4) && SavedBackColor != BorderColor)
                {
                    SavedBackColor = BorderColor;
                    BorderColor = MTThemes.GetColor(Theme_Color.Blue4);
                }
                else
                    SavedBackColor = Color.Empty;
            }

            base.OnResizeBegin(e);
        }

        protected override void OnResizeEnd(EventArgs e)
        {
            // Restores the saved color only while the highlight is still showing and a color was
            // saved. A frame whose account color was already Blue4 therefore stays as it is.
            if (BorderColor == MTThemes.GetColor(Theme_Color.Blue4))
            {
                if (SavedBackColor != Color.Empty)
                    BorderColor = SavedBackColor;
            }

            base.OnResizeEnd(e);
        }

        protected void ribCmbAccount_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Sets Account from the selected item's Tag and, when linked and not inside
            // UpdateAccountDisplay, broadcasts the old and new keys to other trading windows. It
            // is ignored until OnLoadCompleted clears IgnoreCMBSiteChange, and for no selection.
            // Reselecting the same key reassigns only when Account is null, for example when the
            // key came from a layout before the account object was set.
            int index = -1;
            TradeAccount ta = null;
            string oldAccountKey = null;
            string newAccountKey = null;
            try
            {
                index = ribCmbAccount.SelectedIndex;
                if (IgnoreCMBSiteChange || index < 0 || ribCmbAccount.Items.Count == 0)
                    return;

                ta = ribCmbAccount.Items[index].Tag as TradeAccount;
                // The combo's own image copies the selected item's colored line.
                ribCmbAccount.SmallImage = ribCmbAccount.Items[index].SmallImage;

                oldAccountKey = AccountKey;
                newAccountKey = ta?.AccountKey;
                if (oldAccountKey != newAccountKey || Account == null)
                {
                    this.Account = ta;

                    if (KeepAccountLinked && !IgnnoreCMBLinkChange)
                        OnAccountLinkChanged(this, oldAccountKey, newAccountKey);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
                    null, null, ex, 
                    String.Format("ribCmbAccount_SelectedIndexChanged Params: index={0}, oldAccountKey={1} = newAccountKey={2}", index, oldAccountKey, newAccountKey));
            }
        }

        private void Ribbon_SizeChanged(object sender, EventArgs e)
        {
            UpdatePanelSize();
        }

        // for thread safety and to avoid enumeration changed exceptions if there are multiple threads involved.
        protected virtual void PopulateAccounts()
        {
            // Requests a rebuild of the account combo. While a layout reloads, or before the
            // handle exists, it retries after 300 ms. Otherwise the first caller sets
            // inPopulateAccounts and schedules _populateAccounts after 100 ms on the window's sync
            // context; calls before that run clears the flag are dropped.
            if (IsClosed || IsDisposed)
                return;

            // wait for a while to give things time to load
            if (MTSettings.CurrentApp.InLayoutReload || !this.IsHandleCreated)
            {
                PRIRONOR.Shared.MTDelayedAction.DelayedAction(300, PopulateAccounts, "PopulateAccounts.LayoutDelay", default(System.Threading.CancellationToken), false);
                return;
            }
            if (Interlocked.Exchange(ref inPopulateAccounts, 1L) != 0L) return;
            MTDelayedAction.DelayedAction(100, _populateAccounts, "TradeWindowBase.PopulateAccounts", (SynchronizationContext)null,
                GetSyncContext, default(CancellationToken), false);
        }

        /// <summary>
        /// Normally this can be null, but when opening multiple trade account views for a site 
        /// that has forex and futures (like Ninjatrader), we need to be able to limit the types of accounts
        /// </summary>
        public string RestrictSingleBrokerID { get; set; } = null;

        /// <summary>
        /// The display name of an account in the account combo: site.Name + ": " + account.Name
        /// </summary>
        /// <param name="site"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public static string GetSiteComboName(TradeSettingsUser site, TradeAccount account) => $"{site.Name}: {account.Name}";

        /// <summary>
        /// Has this window populated its accounts
        /// </summary>
        protected bool accountsPopulated { get; private set; }

        /// <summary>
        /// Clears and refills the combo from enabled accounts, sorted by name. It uses all trade
        /// sites, ordered by site ID then name, or only the restricted site. It then picks the
        /// selection, frame color and frame visibility, and finally starts a background pass that
        /// paints each item's colored line. A restricted site that is not configured leaves the
        /// combo empty.
        /// </summary>
        void _populateAccounts()
        {
            if (IsClosed || IsDisposed)
                return;

            var control = ribCmbAccount;
            int selIndex = -1;
            int defaultIndex = -1;
            int newIndex = 0;

            try
            {
                // Set first, so TradeSites changes from now on repopulate the combo through
                // TradeSites_ValueChanged.
                accountsPopulated = true;
                // Stops an earlier image pass before the items it paints are removed.
                _populateCancel?.Cancel();

                control.Items.Clear();

                // The guard is released only after the combo is cleared, so a request arriving
                // during the refill schedules another complete rebuild.
                Interlocked.Exchange(ref inPopulateAccounts, 0);

                int maxNumNomTradingAccounts = Int32.MaxValue;

                // When trading accounts are restricted, only the first N enabled accounts are
                // listed. The first one over the limit triggers a single access prompt, and later
                // ones are skipped silently. Example: a limit of 2 with 4 enabled accounts lists 2
                // and prompts once, on the third.
                if (MTSettings.ACCOUNT_RestrictTradingAccounts)
                    maxNumNomTradingAccounts = MTSettings.ACCOUNT_RestrictNumTradingAccounts;

                int numNomTradingAccounts = 0;
                List<TradeSettingsUser> siteList = null;
                if (String.IsNullOrWhiteSpace(this.RestrictSingleBrokerID))
                {
                    siteList = MTSettings.TradeSites.Values.OrderBy(X => X.SiteID).ThenBy(X => X.Name).ToList();
                }
                else
                {
                    TradeSettingsUser tsu = MTSettings.TradeSites.Values.FirstOrDefault(X => X.SiteID == this.RestrictSingleBrokerID);
                    if (tsu == null)
                        return;

                    siteList = new List<TradeSettingsUser>();
                    siteList.Add(tsu);
                }

                foreach (TradeSettingsUser site in siteList)
                {
                    List<TradeAccount> l = new List<TradeAccount>(site.Accounts.OrderBy(X => X.Name));

                    foreach (TradeAccount acc in l)
                    {
                        if (!acc.Enabled)
                            continue;

                        numNomTradingAccounts++;
                        if (numNomTradingAccounts > maxNumNomTradingAccounts)
                        {
                            if (numNomTradingAccounts == maxNumNomTradingAccounts + 1)
                            {
                                MTSettings.ACCOUNT_AccessPrompt(this, LoginFlags.RestrictAuthF_ACC_RestrictTradingAccounts, null, null, false, true);
                            }
                            continue;
                        }


                        C1.Win.C1Ribbon.RibbonButton _button = null;

                        _button = new C1.Win.C1Ribbon.RibbonButton();
                        newIndex = control.Items.Add(_button);
                        _button.Name = acc.AccountKey;
                        _button.Text = GetSiteComboName(site, acc);
                        _button.Tag = acc;
                        // The selection prefers the window's current key, then the default trade
                        // account, then the first item.
                        if (_button.Name == this.AccountKey)
                            selIndex = newIndex;

                        // If there is no selected account, we prefer to use the default account at the default index
                        if (defaultIndex < 0 && acc.AccountKey == MTSettings.DefaultTradeAccountKey) 
                            defaultIndex = newIndex;
                    }
                }

                if (selIndex < 0)
                    selIndex = defaultIndex;

                if (selIndex < 0 && control.Items.Count > 0) selIndex = 0;

                // Setting SelectedIndex fires the change handler, which assigns Account now that
                // IgnoreCMBSiteChange is clear.
                if (selIndex >= 0 && selIndex != control.SelectedIndex)
                    control.SelectedIndex = selIndex;

                // The grip shows only when the list is longer than the 17-item drop-down limit set
                // in InitializeComponent.
                control.GripHandleVisible = control.Items.Count > control.MaxDropDownItems;
                // Frame color and visibility follow the new list, because both depend on item
                // positions and item count.
                this.BorderColor = GetAccountKeyColor(this.AccountKey);
                this.BorderShown = control.Items.Count > 1;
            }
            catch (System.InvalidOperationException ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
            }
            finally
            {
                // The caption is refreshed and a new image pass is started even after an error or
                // the early return for a missing site.
                SetCaption();
                int numItems = control.Items.Count;

                // start a new image painting pass
                _populateCancel = new CancellationTokenSource();
                var cancelToken = _populateCancel.Token;

                // The pass first posts the combo's own image. For each item it then computes the
                // color off the UI thread and sends that item's image update, with a 1 ms pause
                // between items. Before each step it checks the token and window state, so a newer
                // populate or a closing window stops it.
                MTDelayedAction.DelayedAction(0, () =>
                {
                    try
                    {
                        if (IsClosed || IsDisposed) return;

                        UIPost(UpdateSmallImage, null, MTErrorObj.Actions.Log);

                        for (int i = 0; i < numItems; ++i)
                        {
                            if (IsClosed || IsDisposed || cancelToken.IsCancellationRequested) return;
                            int itemIndex = i;

                            System.Drawing.Color accountColor = GetLinkColor(itemIndex);

                            // give a chance for the UI to do something
                            Thread.Sleep(1);
                            UISend(_ =>
                            {
                                if (IsClosed || IsDisposed || cancelToken.IsCancellationRequested) return;
                                control.Items.BeginUpdate();

                                control.Items[itemIndex].SmallImage = this.GetAccountColoredLine(accountColor);

                                control.Items.EndUpdate();
                            }, null, MTErrorObj.Actions.Log);
                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                    }
                }, "PopulateAccounts.SetImages", _populateCancel.Token, true);
            }
        }

        /// <summary>
        /// Paints the combo's own image in the selected item's position color; no selection or an
        /// out-of-range index leaves the image unchanged.
        /// </summary>
        private void UpdateSmallImage(object state)
        {
            try
            {
                if (IsClosed || IsDisposed)
                    return;

                if (ribCmbAccount.SelectedIndex < 0 || ribCmbAccount.SelectedIndex >= ribCmbAccount.Items.Count)
                    return;

                System.Drawing.Color accountColor = GetLinkColor(ribCmbAccount.SelectedIndex);
                ribCmbAccount.SmallImage = GetAccountColoredLine(accountColor);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Maps an item position to one of 26 link color values, starting at value 1 and wrapping:
        /// index 0 gives 1, index 25 gives 26, and index 26 gives 1 again.
        /// </summary>
        protected System.Drawing.Color GetLinkColor(int index)
        {
            return MTUtil.GetLinkLightColor((MTLinkColor)(index % 26 + 1));
        }

        /// <summary>
        /// A 16-pixel line in the account color, drawn as a box or with a check mark when
        /// requested.
        /// </summary>
        protected System.Drawing.Image GetAccountColoredLine(System.Drawing.Color accountColor, bool MakeBox = false, bool CheckMark = false)
        {
            return MTUtil.GetColoredLine(accountColor, accountColor, 16, MakeBox, CheckMark);
        }
        /// <summary>
        /// Looks up the key among the combo item Names and returns that position's link color, so
        /// the frame matches the item images. An unknown or null key uses position 0's color, and
        /// an empty combo returns the current BackgroundColor.
        /// </summary>
        protected Color GetAccountKeyColor(string accountKey)
        {
            Color clr = BackgroundColor;

            if (this.ribCmbAccount != null && this.ribCmbAccount.Items != null && this.ribCmbAccount.Items.Count > 0)
            {
                int index = 0;
                for (int i = 0; i < this.ribCmbAccount.Items.Count; ++i)
                {
                    if (accountKey == this.ribCmbAccount.Items[i].Name)
                    {
                        index = i;
                        break;
                    }
                }

                index = index % 26 + 1;

                clr = MTUtil.GetLinkLightColor((MTLinkColor)index);
            }

            return clr;
        }

        /// <summary>
        /// Ignored until the combo has been filled once, which leaves the first fill to
        /// OnLoadCompleted.
        /// </summary>
        protected virtual void TradeSites_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            if (this.accountsPopulated)
                PopulateAccounts();
        }

        /// <summary>
        /// Removes each static subscription made in the constructor and stops this account's trade
        /// data. Base close handling runs even if one of these steps throws.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                MTSettings.TradeSites.ValueChanged -= TradeSites_ValueChanged;
                MTSettings.WindowManagementChanged -= MTSettings_WindowManagementChanged;
                MTSettings.TradeSettingsChanged -= MTSettings_TradeSettingsChanged;
                TradingAuthPrompt.TradingAuthChanged -= TradingAuthPrompt_TradingAuthChanged;
                AccountLinkChanged -= TradeWindow_AccountLinkChanged;

                MTTradeManager.Current.TradeAccountStop(this.AccountKey);
            }
            finally
            {
                base.OnFormClosed(e);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The panel is recomputed after base sizing, so it uses the new client size.
            base.OnResize(e);

            UpdatePanelSize();
        }

        protected override void OnVisualStyleChanged(EventArgs e)
        {
            base.OnVisualStyleChanged(e);

            // Dark themes get a 1-pixel frame, light ones 2 pixels.
            if (MTThemes.IsDark(base.VisualStyleOrTheme))
                BorderWidth = 1;
            else
                BorderWidth = 2;
        }

        /// <summary>
        /// Applies the layout's linked flag to the toggle. When the stored key and Account
        /// disagree, it looks the account up by key (only with trading enabled) and selects it in
        /// the combo. If the combo is not filled yet, nothing is selected, and _populateAccounts
        /// later picks the current key.
        /// </summary>
        protected override void OnLayoutLoaded()
        {
            if (IsClosed || IsDisposed)
                return;

            base.OnLayoutLoaded();
            this.ribBtAccountSync.Pressed = this.KeepAccountLinked;
            if (this.Account == null || this.Account.AccountKey != this.AccountKey)
            {
                if (this.TradingEnabled && !String.IsNullOrWhiteSpace(this.AccountKey))
                {
                    this.Account = MTSettings.GetTradeAccountByKey(this.AccountKey);
                }

                UpdateAccountDisplay();
            }
        }

        protected override void OnLoadCompleted(System.EventArgs e)
        {
            // The BorderColor self-assignment below applies a color stored before the window was
            // loaded, since the setter skipped the background update until IsLoaded was true.
            base.OnLoadCompleted(e);

            // adjust the convenience border color for the current ui theme
            this.BorderColor = this.BorderColor;

            // From here on, selection changes set Account, so the first fill below selects and
            // applies the account.
            IgnoreCMBSiteChange = false;

            // populate after the layout
            PopulateAccounts();
        }

        /// <summary>
        /// Handles account shortcuts itself when the window has an account key, and otherwise hands
        /// them, and all other actions, to the base. The account view opens through
        /// TradeAccountView.CreateInThread with newInstance true; the trade ticket receives the
        /// given symbols.
        /// </summary>
        public override bool MainAction(MTShortcuts.Action action, List<MTSymbol> Symbols)
        {
            switch (action)
            {
                case MTShortcuts.Action.Many_ChangeBroker:
                    RibonComboBoxDropdown(ribCmbAccount);
                    return true;

                case MTShortcuts.Action.Global_AccountView:
                    if (!String.IsNullOrEmpty(AccountKey))
                        TradeAccountView.CreateInThread(typeof(TradeAccountView), AccountKey, true, null);
                    else
                        return base.MainAction(action, Symbols);
                    return true;

                case MTShortcuts.Action.Global_TradeTicket:
                    if (!String.IsNullOrWhiteSpace(this.AccountKey))
                        MTSettings.SendToTradeTicket(Symbols, this.AccountKey, false);
                    else
                        return base.MainAction(action, Symbols);
                    return true;
            }

            return base.MainAction(action, Symbols);
        }

        /// <summary>
        /// Updates the size of the attached panel to take into account the desired border.
        /// </summary>
        void UpdatePanelSize()
        {
            // Places the panel under the visible ribbon and insets it by the frame on all sides.
            // Example: client 515×450, ribbon 155 high and frame 2 give location (2, 157) and size
            // 511×291. Sizes that would be zero or negative are not applied.
            if (panelMain == null)
                return;

            int border = this.BorderShown ? this.BorderWidth : 0;
            int top = ((Ribbon != null && Ribbon.Visible) ? Ribbon.Height : 0);

            panelMain.Location = new System.Drawing.Point(border, top + border);

            Size z = base.ClientSize;
            z.Width -= border * 2;
            z.Height -= (border * 2) + top;
            if (panelMain.Size != z && z.Width > 0 & z.Height > 0)
            {
                panelMain.Size = z;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Remove any server ID session that was matching the provided stream id
        /// </summary>
        /// <param name="streamerID"></param>
        /// <param name="subType"></param>
        public override void RemoveStreamerID(string streamerID, StreamerSymbolSubTypeFlags subType = StreamerSymbolSubTypeFlags.All)
        {
            // Reacts only when the trade subtype is included. On the UI thread it clears Account
            // if the removed streamer is this window's trading site, then rebuilds the combo.
            if ((subType & StreamerSymbolSubTypeFlags.Trade) == StreamerSymbolSubTypeFlags.None)
                return;

            UIPost((a) => {
                if (MTTradeManager.GetSiteIDFromKey(this.AccountKey) == streamerID)
                    this.Account = null;

                PopulateAccounts();
            });
        }
        /// <summary>
        /// Builds the ribbon with one Main tab, whose group holds the account toolbar (combo and
        /// link toggle) and the window toolbar (lock, trade ticket, account view, trade log). It
        /// adds the panel and wires the combo, toggle, buttons, dialog launcher and quick access
        /// toolbar to their handlers in this class.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TradeWindowBase));
            this.panelMain = new System.Windows.Forms.Panel();
            this.ribTabTrading = new C1.Win.C1Ribbon.RibbonTab();
            this.ribGroupTradeMain = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribToolbarTradingAccount = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribCmbAccount = new C1.Win.C1Ribbon.RibbonComboBox();
            this.ribBtAccountSync = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribToolBarTradingWindows = new C1.Win.C1Ribbon.RibbonToolBar();
            this.ribBtTradeTicket = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtAccountView = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtTradeLog = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtTradeLock = new C1.Win.C1Ribbon.RibbonToggleButton();
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).BeginInit();
            this.SuspendLayout();
            // 
            // Ribbon
            // 
            this.Ribbon.Size = new System.Drawing.Size(515, 155);
            this.Ribbon.Tabs.Add(this.ribTabTrading);
            this.Ribbon.Visible = true;
            this.ribQat.ItemsChanged += new C1.Win.C1Ribbon.QatItemsChangedEventHandler(this.ribQat_ItemsChanged);
            // 
            // panelMain
            // 
            this.panelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMain.Location = new System.Drawing.Point(2, 57);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(501, 381);
            this.panelMain.TabIndex = 0;
            // 
            // ribTabTrading
            // 
            this.ribTabTrading.Groups.Add(this.ribGroupTradeMain);
            this.ribTabTrading.Name = "ribTabTrading";
            this.ribTabTrading.Text = "Main";
            // 
            // ribGroupTradeMain
            // 
            this.ribGroupTradeMain.HasLauncherButton = true;
            this.ribGroupTradeMain.Items.Add(this.ribToolbarTradingAccount);
            this.ribGroupTradeMain.Items.Add(this.ribToolBarTradingWindows);
            this.ribGroupTradeMain.Name = "ribGroupTradeMain";
            this.ribGroupTradeMain.Text = "Main";
            this.ribGroupTradeMain.DialogLauncherClick += new System.EventHandler(this.ribGroupMain_DialogLauncherClick);
            // 
            // ribToolbarTradingAccount
            // 
            this.ribToolbarTradingAccount.Items.Add(this.ribCmbAccount);
            this.ribToolbarTradingAccount.Items.Add(this.ribBtAccountSync);
            this.ribToolbarTradingAccount.MarginBottom = 0;
            this.ribToolbarTradingAccount.MarginTop = 0;
            this.ribToolbarTradingAccount.Name = "ribToolbarTradingAccount";
            // 
            // ribCmbAccount
            // 
            this.ribCmbAccount.DropDownStyle = C1.Win.C1Ribbon.RibbonComboBoxStyle.DropDownList;
            this.ribCmbAccount.Label = "Account";
            this.ribCmbAccount.MaxDropDownItems = 17;
            this.ribCmbAccount.Name = "ribCmbAccount";
            this.ribCmbAccount.TextAreaWidth = 200;
            this.ribCmbAccount.SelectedIndexChanged += new System.EventHandler(this.ribCmbAccount_SelectedIndexChanged);
            // 
            // ribBtAccountSync
            // 
            this.ribBtAccountSync.Name = "ribBtAccountSync";
            this.ribBtAccountSync.Pressed = true;
            this.ribBtAccountSync.Text = "Linked";
            this.ribBtAccountSync.ToolTip = resources.GetString("ribBtAccountSync.ToolTip");
            this.ribBtAccountSync.PressedChanged += new System.EventHandler(this.ribBtAccountSync_PressedChanged);
            // 
            // ribToolBarTradingWindows
            // 
            this.ribToolBarTradingWindows.Items.Add(this.ribBtTradeLock);
            this.ribToolBarTradingWindows.Items.Add(this.ribBtTradeTicket);
            this.ribToolBarTradingWindows.Items.Add(this.ribBtAccountView);
            this.ribToolBarTradingWindows.Items.Add(this.ribBtTradeLog);
            this.ribToolBarTradingWindows.MarginBottom = 0;
            this.ribToolBarTradingWindows.MarginTop = 0;
            this.ribToolBarTradingWindows.Name = "ribToolBarTradingWindows";
            // 
            // ribBtTradeTicket
            // 
            this.ribBtTradeTicket.Name = "ribBtTradeTicket";
            this.ribBtTradeTicket.Text = "| New Trade Ticket";
            this.ribBtTradeTicket.Click += new System.EventHandler(this.ribBtTrade_Click);
            // 
            // ribBtAccountView
            // 
            this.ribBtAccountView.Name = "ribBtAccountView";
            this.ribBtAccountView.Text = "| Account View";
            this.ribBtAccountView.Click += new System.EventHandler(this.ribBtAccountView_Click);
            // 
            // ribBtTradeLog
            // 
            this.ribBtTradeLog.Name = "ribBtTradeLog";
            this.ribBtTradeLog.Text = "| Trade Log";
            this.ribBtTradeLog.Click += new System.EventHandler(this.ribBtTradeLog_Click);
            // 
            // ribBtTradeLock
            // 
            this.ribBtTradeLock.AllowImageScaling = false;
            this.ribBtTradeLock.Name = "ribBtTradeLock";
            this.ribBtTradeLock.SmallImage = global::PRIRONOR.Properties.Resources.trade_lock2;
            this.ribBtTradeLock.Click += new System.EventHandler(this.ribBtTradeLock_Click);
            // 
            // TradeWindowBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(515, 450);
            this.Controls.Add(this.panelMain);
            this.Name = "TradeWindowBase";
            this.Controls.SetChildIndex(this.panelMain, 0);
            this.Controls.SetChildIndex(this.Ribbon, 0);
            ((System.ComponentModel.ISupportInitialize)(this.Ribbon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Pause the layout of the order ticket
        /// </summary>
        /// <param name="value"></param>
        public virtual void PauseLayoutTicket(bool value)
        {
            // Nested pause counter. The first pause (0 to 1) clears the missed count and the
            // paused peg and update state. Each resume decrements, and at zero or below the count
            // is reset to 0 and LayoutTicketAfterPause runs once if layouts were missed meanwhile.
            // Example: pause, pause, miss, resume (count 1, nothing), resume (count 0, relayout).
            if (value)
            {
                if (1 == Interlocked.Increment(ref _pauseLayoutCount))
                {
                    this._missedLayoutCount = 0;
                    paused_TurnOFFPricePeg = false;
                    paused_UpdateType = OrderUpdateType.None;
                }
            }
            else
            {
                long v = Interlocked.Decrement(ref _pauseLayoutCount);
                if (v <= 0)
                {
                    // Resets to 0 only if no other thread changed the count since the decrement,
                    // which undoes an extra resume that went negative.
                    Interlocked.CompareExchange(ref _pauseLayoutCount, 0, v);
                    // no nested call, and we missed some layouts
                    if (_missedLayoutCount > 0)
                    {
                        _missedLayoutCount = 0;
                        LayoutTicketAfterPause();
                    }
                }
            }
        }

        /// <summary>
        /// Flag for when we are suppose to update and missed it because it was paused
        /// </summary>
        public virtual void MissedLayoutTicket()
        {
            // Counted atomically; at the final resume it only matters whether the count is above
            // zero.
            Interlocked.Increment(ref _missedLayoutCount);
        }

        /// <summary>
        /// Empty in the base; PauseLayoutTicket calls it after the last resume when any layout was
        /// missed.
        /// </summary>
        public virtual void LayoutTicketAfterPause()
        {
            // optional
        }

        /// <summary>
        /// Is the layout paused
        /// </summary>
        public bool LayoutTicketPaused => _pauseLayoutCount > 0;


        /// <summary>
        /// With hover tooltips on, shortcut hints are built from the current tooltips; otherwise
        /// the three tooltips are cleared.
        /// </summary>
        public override void SetMenuActionToolTips()
        {
            base.SetMenuActionToolTips();
            if (MTSettings.TRADE_ShowHoverTooltips)
            {
                ribCmbAccount.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ChangeBroker, ribCmbAccount.ToolTip);
                ribBtTradeTicket.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Global_TradeTicket, ribBtTradeTicket.ToolTip);
                ribBtAccountView.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Global_AccountView, ribBtAccountView.ToolTip);
            }
            else
            {
                ribCmbAccount.ToolTip = null;
                ribBtTradeTicket.ToolTip = null;
                ribBtAccountView.ToolTip = null;
            }
        }

        private void MTSettings_TradeSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The settings event can come from any thread, so the tooltip refresh is posted to the
            // window's UI thread.
            UIPost((a) => { SetMenuActionToolTips(); });
        }


        private void ribBtTrade_Click(object sender, EventArgs e)
        {
            // Does nothing without an account key; otherwise it sends the window's symbol to a
            // trade ticket for this account.
            if (!String.IsNullOrWhiteSpace(AccountKey))
                MTSettings.SendToTradeTicket(this.Symbol, AccountKey, true);
        }

        public void ribBtAccountView_Click(object sender, EventArgs e)
        {
            // Goes through MainAction, so the button and the keyboard shortcut behave the same
            // way.
            MainAction(MTShortcuts.Action.Global_AccountView, new List<MTSymbol>() { this.Symbol });
        }

        private void ribBtTradeLog_Click(object sender, EventArgs e)
        {
            MTContentWindow.CreateInThread(typeof(TradeLogWindow), new MTSymbol("**NA**"));
        }

        private void TradingAuthPrompt_TradingAuthChanged(object sender, EventArgs e)
        {
            UpdateTradeLockIcon();
        }

        /// <summary>
        /// Posted to the UI thread. It shows the locked image unpressed while the account needs
        /// authorization, and the unlocked image pressed otherwise. The button is disabled for the
        /// Never and TimePerAccount frequencies, where ribBtTradeLock_Click returns at once.
        /// </summary>
        void UpdateTradeLockIcon()
        {
            if (IsClosed || IsDisposed)
                return;

            UIPost((a) =>
            {
                try
                {
                    if (IsClosed || IsDisposed)
                        return;

                    if (TradingAuthPrompt.NeedsPrompt(Account))
                    {
                        ribBtTradeLock.SmallImage = new System.Drawing.Bitmap(global::PRIRONOR.Properties.Resources.trade_lock2);
                        ribBtTradeLock.Pressed = false;
                    }
                    else
                    {
                        ribBtTradeLock.SmallImage = new System.Drawing.Bitmap(global::PRIRONOR.Properties.Resources.trade_unlock2);
                        ribBtTradeLock.Pressed = true;
                    }
                    switch (MTSettings.TradingAuthFreq)
                    {
                        case SecurityAuthFreq.Never:
                        case SecurityAuthFreq.TimePerAccount:
                            ribBtTradeLock.Enabled = false;
                            break;
                        default:
                            ribBtTradeLock.Enabled = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                }

            }, null, MTErrorObj.Actions.Log);
        }

        /// <summary>
        /// The user is going to lock or unlock trading, ask for password if necessary, depending on the setting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ribBtTradeLock_Click(object sender, EventArgs e)
        {
            // When locked, shows the authorization prompt below and to the right, with
            // tradeLockUnlock as the callback. When unlocked, calls ClearAuth(null); the icon
            // refreshes whenever TradingAuthPrompt raises TradingAuthChanged.
            bool prompt;

            switch (MTSettings.TradingAuthFreq)
            {
                case SecurityAuthFreq.Never:
                case SecurityAuthFreq.TimePerAccount:
                    return;
            }

            prompt = TradingAuthPrompt.NeedsPrompt(Account);

            if (prompt)
                TradingAuthPrompt.ShowTradeAuth(this, Account, tradeLockUnlock, System.Drawing.Point.Empty, ToolStripDropDownDirection.BelowRight);
            else
                TradingAuthPrompt.ClearAuth(null);
        }

        private void tradeLockUnlock(bool Authenticated)
        {
            if (!Authenticated)
                return;
            try
            {
            }
            catch (Exception exp)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
                    null, null, exp);
            }
        }

        /// <summary>
        /// Opens the trading accounts settings page, focused on this account's node when an account
        /// is set.
        /// </summary>
        private void ribGroupMain_DialogLauncherClick(object sender, EventArgs e)
        {
            // Add call to specific account page
            string key = null;
            if (this.Account != null)
                key = this.Account.NodeID;
            MTSettings.ShowSettingsWindow(typeof(PRIRONOR.SettingsUI.SettingsTradingAccounts), key);
        }


        /// <summary>
        /// Keeps the account combo and its link toggle together in the quick access toolbar. Adding
        /// either one adds the other, and removing either removes the other. Nothing happens while
        /// QAT settings load, before the window is loaded, or while a layout load is pending.
        /// </summary>
        private void ribQat_ItemsChanged(object sender, C1.Win.C1Ribbon.QatItemsChangedEventArgs e)
        {
            try
            {
                if (inLoadQATSettings || !this.IsLoaded || IsLayoutLoadPending)
                    return;

                C1.Win.C1Ribbon.RibbonItem secondItem = null;
                int needInsertIndex = -1;
                if (e.Item as C1.Win.C1Ribbon.RibbonItem == this.ribCmbAccount)
                    secondItem = this.ribBtAccountSync;
                else if (e.Item as C1.Win.C1Ribbon.RibbonItem == this.ribBtAccountSync)
                {
                    secondItem = this.ribCmbAccount;
                    // Inserting the combo at the toggle's index places the combo in front of the
                    // toggle.
                    needInsertIndex = this.ribQat.Items.IndexOf(e.Item as C1.Win.C1Ribbon.RibbonItem);
                }
                else return;

                if (e.Action == C1.Win.C1Ribbon.QatItemAction.Add)
                {
                    // The paired change is posted to run after this handler, and is made under the
                    // ribbon's PaintLock.
                    if (!this.ribQat.Items.Contains(secondItem))
                        UIPost((a) =>
                        {
                            try
                            {
                                lock (this.Ribbon.PaintLock)
                                {
                                    if (needInsertIndex >= 0)
                                        this.ribQat.Items.Insert(needInsertIndex, secondItem);
                                    else
                                        this.ribQat.Items.Add(secondItem);
                                }
                            }
                            // these patterns are common when control events cause other actions, its ok.
                            catch (System.InvalidOperationException ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                            }
                            catch (Exception ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                            }
                        });
                }
                else if (e.Action == C1.Win.C1Ribbon.QatItemAction.Remove)
                {
                    if (this.ribQat.Items.Contains(secondItem))
                    {
                        UIPost((a) =>
                        {
                            try
                            {
                                lock (this.Ribbon.PaintLock)
                                {
                                    this.ribQat.Items.Remove(secondItem);
                                }

                            }
                            // these patterns are common when control events cause other actions, its ok.
                            catch (System.InvalidOperationException ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
                            }
                            catch (Exception ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Separate window management for only trading windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void MTSettings_WindowManagementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Applies the taskbar setting on the UI thread, and only when it differs from the
            // current one.
            UIPost((a) =>
            {
                // We need to separate this icon from the other programs
                if ((!IsClosed && !IsDisposed) && MTShowInTaskbar != MTSettings.SeparateIconForTradingWindowsGET)
                    MTShowInTaskbar = MTSettings.SeparateIconForTradingWindowsGET;
            });
        }

        /// <summary>
        /// Order ID kept for _cancelOrder, which may run later as the authorization callback; each
        /// TRADE_CancelOrder call overwrites it.
        /// </summary>
        string _cancelCurrentOrderID;

        /// <summary>
        /// This cancels and order or a flatten request.
        /// This should only use the Account to actually send the cancel.  The Account provided
        /// should not be used to determine where to send the cancel.  All calling code should take
        /// care to ensure that the Account used here represents the account where the cancel should
        /// be submitted.
        /// </summary>
        /// <param name="OrderID"></param>
        /// <returns></returns>
        public bool TRADE_CancelOrder(string OrderID, string Desc)
        {
            // Returns false when trading is not allowed for the account, when the user declines
            // the confirmation, or when an authorization prompt is shown, in which case
            // _cancelOrder runs if it is approved. Otherwise it calls _cancelOrder directly and
            // returns true, even if no trade streamer is found. Ticking "Do not prompt again"
            // turns TRADE_ConfirmSubmit off for every window.
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders"))
                return false;

            _cancelCurrentOrderID = OrderID;

            bool needsConfirm = false;
            DialogResult pick = DialogResult.Yes;


            if (MTSettings.TRADE_ConfirmSubmit)
            {
                needsConfirm = true;
                pick = TaskDialog.TaskDialog.ShowTaskDialogBox(
                    this, //owner
                    String.Format("Cancel Order - {0}", "ChartPattern Trader"), //title
                    "Do you want to cancel the selected order", //main
                    $"Account: {Account.Parent.Name}: {Account.Name}\r\nOrder: {Desc}", //content
                    null,
                    null,
                    MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), //verification
                    null,
                    null,
                    TaskDialog.eTaskDialogButtons.YesNo,
                    TaskDialog.eSysIcons.Question,
                    TaskDialog.eSysIcons.Information,
                    0,
                    null,
                    false);

                if (TaskDialog.TaskDialog.VerificationChecked)
                {
                    MTSettings.TRADE_ConfirmSubmit = false;
                }
            }

            if (pick != DialogResult.Yes)
            {
                return false;
            }

            // A true result means the prompt took over and will call _cancelOrder with its
            // outcome.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _cancelOrder, System.Drawing.Point.Empty, ToolStripDropDownDirection.BelowRight, needsConfirm))
            {
                return false;
            }


            _cancelOrder(true);
            return true;
        }

        private void _cancelOrder(bool Authenticated)
        {
            // Sends one CancelOrder for the stored ID through the account's trade streamer and
            // records it in PendingCommands first; without a streamer nothing is sent or recorded.
            try
            {
                if (!Authenticated)
                    return;
                if (_cancelCurrentOrderID == null)
                    return;

                CancelOrder cancelOrder = new CancelOrder(Account.AccountID, ((string)_cancelCurrentOrderID));

                IBaseStreamer tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                if (tradeStreamer == null)
                    return;

                PendingCommands.Add(cancelOrder);
                tradeStreamer.TradeSendCommand(cancelOrder);
            }
            catch (System.ArgumentException ex1)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex1);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
                   null, null, ex);
            }
        }


        /// <summary>
        /// This cancels all open orders on the window symbol that match the action.
        /// This should only use the Account to actually send the cancel.  The Account provided
        /// should not be used to determine where to send the cancel.  All calling code should take
        /// care to ensure that the Account used here represents the account where the cancel should
        /// be submitted.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="FromHotkey"></param>
        /// <returns></returns>
        public bool TRADE_CancelAll(OrderAction action = (OrderAction.AllBuys | OrderAction.AllSells), bool FromHotkey = false)
        {
            // Hotkey calls skip the confirmation. Only the combined buys-and-sells, Buy and Sell
            // actions get a dialog; other action values go ahead without asking. The action is
            // stored in _cancelAllAction before any authorization prompt, because _cancelAll reads
            // it from there.
            if (!TradeAccount.AllowTrading(Account, "Cancelling Orders"))
                return false;

            if (MTLogging.Level(10))
                System.Diagnostics.Trace.WriteLine("TradeWindowBase.TRADE_CancelAll CALLED FOR account " + Account.AccountID + " : Window : " + this.SafeText, "~INF~");

            bool needsConfirm = false;
            DialogResult pick = DialogResult.Yes;


            if (!FromHotkey)
            {
                if (MTSettings.TRADE_ConfirmSubmit)
                {
                    needsConfirm = true;
                    string order = null;
                    switch (action)
                    {
                        case (OrderAction.AllBuys | OrderAction.AllSells):
                            order = "";
                            break;

                        case OrderAction.Buy:
                            order = " BUY";
                            break;

                        case OrderAction.Sell:
                            order = " SELL";
                            break;
                    }
                    // A null order text means an action with no dialog wording, which is treated
                    // as confirmed.
                    if (order == null)
                        pick = DialogResult.Yes;
                    else
                    {
                        pick = TaskDialog.TaskDialog.ShowTaskDialogBox(
                            this, //owner
                            "Cancel ALL" + order + " Orders - ChartPattern Trader", //title
                            "Do you want to cancel ALL" + order + " orders on " + this.StrSymbol + " for account: " + Account.Parent.Name + ": " + Account.Name + " ?", //main
                            null, //content
                            null,
                            null,
                            MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), //verification
                            null,
                            null,
                            TaskDialog.eTaskDialogButtons.YesNo,
                            TaskDialog.eSysIcons.Question,
                            TaskDialog.eSysIcons.Information,
                            0,
                            null,
                            false
                            );
                        if (TaskDialog.TaskDialog.VerificationChecked)
                        {
                            MTSettings.TRADE_ConfirmSubmit = false;
                        }
                    }
                }
            }

            if (pick != DialogResult.Yes)
            {
                return false;
            }

            _cancelAllAction = action;

            if (TradingAuthPrompt.ShowTradeAuth(this, Account, _cancelAll, System.Drawing.Point.Empty, ToolStripDropDownDirection.BelowLeft, needsConfirm))
            {
                return false;
            }
            _cancelAll(true);

            return true;
        }

        private void _cancelAll(bool Authenticated)
        {
            if (!Authenticated)
                return;

            // Collects this account's open cancelable orders on the window's symbol whose Action
            // shares a flag with _cancelAllAction, and sends their distinct order IDs in one
            // CancelOrder. Example: action Buy with three open buys carrying IDs 1, 1 and 2 sends
            // [1, 2]. No matches, no transactions, or no streamer means nothing is sent.
            List<MTTradeTransaction> Orders = MTTradeManager.Current.GetTransactions(AccountKey)?.Items.FindAll(X=>X.IsOpen && X.Cancelable && ((X.Action & _cancelAllAction)!=OrderAction.None) && X.Symbol == StrSymbol);
            if (Orders != null)
            {
                List<string> OrderIDs = Orders.Select(tran => tran.OrderID).Distinct().ToList();
                if (OrderIDs.Count > 0)
                {
                    if (MTLogging.Level(10))
                        System.Diagnostics.Trace.WriteLine("TradeWindowBase._cancelAll - CANCELLING for account " + Account.AccountID + ": ORDER IDs: " +
                                string.Join(", ", OrderIDs) + " Window : " + this.SafeText, "~INF~");

                    CancelOrder cancelOrder = new CancelOrder(Account.AccountID, OrderIDs);

                    PRIRONOR.Shared.IBaseStreamer tradeStreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                    if (tradeStreamer != null)
                    {
                        PendingCommands.Add(cancelOrder);
                        tradeStreamer.TradeSendCommand(cancelOrder);
                    }
                }
            }
        }

        /// <summary>
        /// On some symbol info feeds, they can be very sporadic sending over each individual symbol
        /// such as in Ninjatrader.
        /// Then the data comes in piecemeal and the
        /// table will fail to calculate.  To combat this, this function calcs a table
        /// after some time has elapsped without any updates to the symbol that is invalid
        /// </summary>
        public void CheckPositionsInvalidSymbols(IList<MTTradePosition> checkPositions, string QuoteSourceID = null)
        {
            // Debounced: each call moves the start time 2 seconds ahead, and only one task runs
            // per window. The task polls every 100 ms and stops when the window closes or every
            // position has finished calculating. After the start time, it waits until the first
            // position's site streamer is idle or streaming, plus 5 seconds (50,000,000 ticks). It
            // then marks positions that have no symbol data as calculation-complete.
            _lastCheckInvalidSymbolsStart = DateTime.UtcNow.AddMilliseconds(2000).Ticks;

            if (Interlocked.CompareExchange(ref _inCheckInvalidSymbols, 1, 0) != 0)
                return;

            MTDelayedAction.DelayedAction(2000, () =>
            {
                try
                {
                    long _checkStreamingDelay = 0L;
                    while (true)
                    {
                        Thread.Sleep(100);

                        if (IsClosed || IsDisposed)
                            return;

                        var _checkPositions = checkPositions.ToList();  // in case checkPositions is mutating
                        if (_checkPositions == null || !_checkPositions.Exists(P => !P.CalcCompleted))
                            return;

                        if (DateTime.UtcNow.Ticks < _lastCheckInvalidSymbolsStart)
                            continue;

                        // determine when the data is fully online
                        if (_checkStreamingDelay == 0L)
                        {
                            // Only the first position's site decides when streaming counts as
                            // online; the moment it is seen is kept for the 5-second grace period.
                            Streamer.Streamer streamer = Program.CurrentApp.StreamSys.GetStreamer(_checkPositions[0].SiteID, null, null, true, "CheckPositionsInvalidSymbols", true);
                            if (streamer == null || streamer.State < StreamerStates.IdleOrStreaming)
                                continue;

                            _checkStreamingDelay = DateTime.UtcNow.Ticks;
                        }

                        if (DateTime.UtcNow.Ticks < 50000000L + _checkStreamingDelay)
                            continue;


                        // After forcing completion the task ends, unless a newer call has pushed
                        // the start time past now, in which case it keeps looping and checks
                        // again.
                        foreach (MTTradePosition tp in _checkPositions)
                        {
                            if (!tp.CalcCompleted && (MTSymbol)null == tp.GetSymbolData(QuoteSourceID))
                            {
                                tp.ForceCalcCompleted = true;
                                if (MTLogging.Level(10))
                                    Trace.WriteLine("TradeWindowBase.CheckPositionsInvalidSymbols - RESET CaclCompleted for " + tp.ToString() + " initiated on Window " + this.SafeText, "~INF~");
                            }
                        }

                        // if the start time was reset, then keep looping
                        if (DateTime.UtcNow.Ticks > _lastCheckInvalidSymbolsStart)
                            return;
                    }
                }
                finally
                {
                    // Released in finally, so a later call can start a new task even after an
                    // exception.
                    Interlocked.Exchange(ref _inCheckInvalidSymbols, 0);
                }
            }, $"TradeWindowBase.CheckPositionsInvalidSymbols TASK for ({this.SafeText})", default(CancellationToken), true);
        }
    }
}
