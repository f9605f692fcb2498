/*
 * Base WinForms window that registers with the shared RegWinManager when its handle is created and
 * unregisters when the handle is destroyed or the form closes. It keeps its UI thread's
 * SynchronizationContext so other threads can marshal work through UIPost and UISend. Startup runs
 * in this order: the constructor captures a context, OnLoad adopts the live context and releases
 * WinStartupLock, and OnShown marks the window shown and posts OnLoadCompleted from a background
 * task. The remaining code handles taskbar buttons while minimized, topmost and bring-to-front, a
 * counted wait cursor, group minimize and restore, and edge snapping in WM_WINDOWPOSCHANGING.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using static PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR.RegWin
{
    [DebuggerDisplay("MTManagedWindow Type={this.GetType().FullName} Text={this.SafeText}")]
    public partial class MTManagedWindow : MTRibbonForm, IUIThreading, IHelpContext
    {
        /// <summary>
        /// When false, OnShown skips BringToFront, WM_NCACTIVATE goes straight to the base, and
        /// OnActivated and OnDeactivate never call RegWinManager.AppActivate or AppDeactivate.
        /// </summary>
        public bool EnableAppHandling;

        public static object C1Lock = new object();
        public static bool UseC1Lock = true;
        /// <summary>
        /// Shared by every window and must be assigned before any window gets a handle outside
        /// design mode. OnHandleCreated calls it inside a try, but OnShown, OnHandleDestroyed,
        /// OnFormClosed, WndProc and the activation handlers use it with no guard.
        /// </summary>
        public static RegWinManager RegWinManager = null;
        /// <summary>
        /// Windows build 10.0.18362 or later, compared with WinOSVersion in MTShowInTaskbar and
        /// OnSizeChanged. On such systems an unthemed window that is hidden from the taskbar is
        /// given a taskbar button while it is minimized.
        /// </summary>
        public static readonly Version minWin10VerSepIcons = new Version(10, 0, 18362, 0);
        public static readonly Version WinOSVersion = Environment.OSVersion.Version;

        /// <summary>
        /// Null until GC_ConnectForm creates one or adopts the other form's connector. Every GC_
        /// helper returns false while it is null.
        /// </summary>
        public GroupConnector GConnector;

        /// <summary>
        /// The constructor sets this to true. UpdateTopmost reads it only on its UISend path, where
        /// a cleared TopMost is assigned a second time when this is true.
        /// </summary>
        public bool IsJustMTManagedWindow { get; set; }

        bool IUIThreading.IsDisposed
        {
            get { return base.IsDisposed; }
        }

        /// <summary>
        /// Keeps the creating thread's SynchronizationContext (WinForms installs one with the first
        /// control), so UIPost and UISend reach this window's UI thread from the start.
        /// </summary>
        public MTManagedWindow()
        {
            // Install runs before the context is read, so SynchronizationContext.Current is
            // already populated on this thread. If it is still null, _uiTaskScheduler stays null
            // until OnLoad sees a different context.
            IsJustMTManagedWindow = true;
            PRIRONOR.Util.UIThreadSyncContext.Install();
            _syncContext = SynchronizationContext.Current;
            if (_syncContext != null)
                _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        #region CulturInfo methods
        public MTManagedWindow(string customCulture, bool Force2DigitDayMonth) : this()
        {
            // Runs after the parameterless constructor has captured the sync context, so changing
            // the culture does not affect marshalling.
            SetCulture(customCulture, Force2DigitDayMonth);
        }

        /// <summary>
        /// Changes only the calling thread's culture. A blank name leaves the culture as it is, and
        /// an unknown name is logged instead of thrown. In both cases the Force2DigitDayMonth step
        /// below still runs on whatever culture the thread has.
        /// </summary>
        public void SetCulture(string customCulture, bool Force2DigitDayMonth = true)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(customCulture))
                {
                    Thread.CurrentThread.CurrentCulture = (System.Globalization.CultureInfo)new System.Globalization.CultureInfo(customCulture);
                    Thread.CurrentThread.CurrentCulture.Force2DigitDayMonth();
                    // The UI culture is set to the same object, so resources and formatting follow
                    // one culture.
                    Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                }
            }
            catch (Exception ex)
            {
                Util.MTError.AddError(new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, string.Format("SET CULTURE issue for ={0}", customCulture)));
            }
            // Runs even when the name was blank or failed, so the thread's existing culture is
            // forced too. When a new culture was set, Force2DigitDayMonth ends up being called
            // twice on it.
            if (Force2DigitDayMonth)
            {
                Thread.CurrentThread.CurrentCulture.Force2DigitDayMonth();
                if (MTLogging.Level(10))
                    Trace.WriteLine("NEW THREAD. Short Date Format = " + Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }
        }
        #endregion


        #region  ****** THREADING ******
        /// <summary>
        /// The primary context used by UIPost and UISend. It is captured in the constructor and can
        /// be replaced once in OnLoad.
        /// </summary>
        private SynchronizationContext _syncContext;
        /// <summary>
        /// Fallback context: the constructor's context, saved the first time OnLoad replaces
        /// _syncContext. UIPost and UISend retry on it when the primary context throws. A second
        /// replacement sets it to null.
        /// </summary>
        private SynchronizationContext _firstSyncContext;
        /// <summary>
        /// Ensures only the first replacement in OnLoad stores a fallback.
        /// </summary>
        private bool _firstSyncContextSet;
        /// <summary>
        /// Set by _uiSendPost after any Send or Post that does not throw. Once true, OnLoad keeps
        /// _syncContext even when the current context differs.
        /// </summary>
        private bool _syncContextTested;
        private TaskScheduler _uiTaskScheduler;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SynchronizationContext SyncContext
        {
            get
            {
                return _syncContext;
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TaskScheduler UITaskScheduler
        {
            get
            {
                return _uiTaskScheduler;
            }
            protected set
            {
                _uiTaskScheduler = value;
            }
        }


        /// <summary>
        /// _safeHandle is cached so that SafeHandle can return the HWND to other threads without
        /// reading Handle. The window is registered with the context of the thread that created the
        /// handle. Any exception is traced, not rethrown, so handle creation still succeeds.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (DesignTimeHelper.IsInDesignMode)
                return;
            try
            {
                _safeHandle = Handle;
                RegWinManager.RegisterWindow(this, SynchronizationContext.Current);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MTManagedWindow ({0}) OnSourceInitialized - error loading form settings: {1}", GetType(), MiscUtil.CleanStackTrace(ex)), "~ERR~");
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            if (DesignTimeHelper.IsInDesignMode)
                return;
            // Cleared before unregistering, so SafeHandle stops returning the destroyed handle.
            // SafeHandle refetches only while IsHandleCreated is true.
            _safeHandle = IntPtr.Zero;
            RegWinManager.UnregisterWindow(this);
        }

        /// <summary>
        /// In design mode only IsLoaded is set. Otherwise the order is: IsShown, an optional
        /// BringToFront, manager notification, then a background task that hands OnLoadCompleted
        /// back to the UI thread. As a result, LoadCompleted fires after the Shown handlers have
        /// returned and the message loop has resumed.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("MTManagedWindow.OnShown START WinID={0} ({1}, {2:X}) ", WinID, GetType(), Handle), "~INF~");
            ;
            base.OnShown(e);
            if (DesignTimeHelper.IsInDesignMode)
            {
                IsLoaded = true;
                return;
            }
            IsShown = true;
            if (this.EnableAppHandling)
                BringToFront(true);
            RegWinManager.WindowIsShown(this);
            var typeStr = GetType().FullName;
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("MTManagedWindow.WindowIsShown FINISHED for type={0}, WinID={1}, ShowInTaskbar={2}", typeStr, this.WinID, this.ShowInTaskbar), "~INF~");
            // LongRunning with the default scheduler keeps the 15 ms sleep off the UI thread. Any
            // exception escaping the task is passed to LogExceptions.
            Task.Factory.StartNew(() =>
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTManagedWindow.OnShown IN TASK for type={0}, WinID={1} - STARTING", typeStr, this.WinID), "~INF~");
                ;
                Thread.Sleep(15);
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTManagedWindow.OnShown IN TASK for type={0}, WinID={1} - After Sleep", typeStr, this.WinID), "~INF~");
                ;
                // UIPost returns false when the window is closed or disposed, or when every
                // available context threw. Only then does the code fall back to a synchronous
                // Control.Invoke, which is skipped for a closed or disposed window. Invoke
                // failures are logged and shown to the user.
                if (!this.UIPost(new SendOrPostCallback(
                                    delegate (object o)
                                    {
                                        OnLoadCompleted(EventArgs.Empty);
                                    }
                               ), null, Actions.Log))
                {
                    try
                    {
                        if (IsClosed || IsDisposed)
                            return;
                        Invoke((Action)(() =>
                        {
                            OnLoadCompleted(EventArgs.Empty);
                        }));
                    }
                    catch (Exception ex)
                    {
                        Util.MTError.AddError(new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log | Actions.ShowToUser, null, MiscUtil.StackTrace, ex, string.Format("Type={0}, SafeText={1}", GetType(), this.SafeText)));
                    }
                }
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTManagedWindow.OnShown IN TASK for {0} - After POST", this.WinID), "~INF~");
                ;
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions(null, false);
            // Set synchronously, so IsLoaded is already true before the posted OnLoadCompleted
            // runs. Snapping in OnPreviewPositionChange becomes possible from this point.
            IsLoaded = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (DesignTimeHelper.IsInDesignMode)
                return;

            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("MTManagedWindow.OnLoad: SetSyncContext again for WinID={0} SafeHandle={1}: {2}", this.WinID, this.SafeHandle, this.SafeText), "~INF~");
            ;
            // base.OnLoad raises the Load handlers while the startup lock is still held. The loop
            // after it exits once per nested Enter, because Monitor is reentrant. IsEntered only
            // reports the current thread's ownership, so the loop does nothing on threads that
            // never took the lock.
            base.OnLoad(e);
            // The thread that created this window holds WinStartupLock (CreateInThread and its kin take it
            // before construction): once the window is loaded the next window thread may start.
            while (Monitor.IsEntered(WinStartupLock)) Monitor.Exit(WinStartupLock);

            // Handles a constructor context that differs from the one pumping this window's
            // messages. It is replaced only when it is null or has never carried a successful
            // call. The first replacement keeps the old context as a fallback, and a later one
            // drops it. The task scheduler is refreshed whenever the two contexts differ.
            if (_syncContext != SynchronizationContext.Current)
            {
                System.Diagnostics.Debug.WriteLine(string.Format("MTManagedWindow.OnLoad ({0}) - SyncContect is different  for WinID={1} {2}", this.GetType().FullName, this.WinID, this.Name));
                if (_syncContext == null || !_syncContextTested)
                {
                    if(!_firstSyncContextSet)
                    {
                        _firstSyncContext = _syncContext;
                        _firstSyncContextSet = true;
                    }
                    else
                        _firstSyncContext = null;
                    _syncContextTested = false;
                    _syncContext = SynchronizationContext.Current;
                }
                _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }
        }

        /// <summary>
        /// SafeText is refreshed before and after the handlers because they may change Text.
        /// Overrides should call the base, or LoadCompleted is never raised.
        /// </summary>
        protected virtual void OnLoadCompleted(EventArgs e)
        {
            SafeText = this.Text;
            LoadCompleted?.Invoke(this, e);
            SafeText = this.Text;
        }

        /// <summary>
        /// Raised on the UI thread through UIPost or Invoke, after OnShown has finished and
        /// IsLoaded is true.
        /// </summary>
        public event EventHandler LoadCompleted;
        #endregion

        #region Form Startup thread

        /// <summary>
        /// Runs from the Closed handler of a window created by CreateInThread. It releases shared
        /// Paintbox resources and then ends the message loop of this window's own thread. The
        /// shared UI thread (Mono) keeps both for its other windows.
        /// </summary>
        protected void OnThreadExit()
        {
            if (PRIRONOR.Util.UIThreadSyncContext.OnShared) return;
            PRIRONOR.Util.Paintbox.StaticDispose();

            try
            {
            }
            catch (Exception ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
            }
            Application.ExitThread();
        }
        #endregion

        #region IDropTarget implementation
        /// <summary>
        /// Empty virtual hooks. Derived windows override them to react to mouse events routed to
        /// them with the originating control.
        /// </summary>
        public virtual void HookedMouseDown(Control C, MouseEventArgs e)
        {

        }

        public virtual void HookedMouseUp(Control C, MouseEventArgs e)
        {

        }

        public virtual void HookedMouseMove(Control C, MouseEventArgs e)
        {

        }
        #endregion


        #region MTShowInTaskbar method
        /// <summary>
        /// The value requested through MTShowInTaskbar. OnSizeChanged reads it back through the
        /// property.
        /// </summary>
        private bool _shouldShowInTaskbar;
        /// <summary>
        /// Counts setter calls in progress. While it is above zero, OnSizeChanged returns early so
        /// that size events raised during the setter do not fight it.
        /// </summary>
        private long _InshowInTaskbarCount;

        /// <summary>
        /// Called by the client to override 
        /// </summary>
        public bool MTShowInTaskbar
        {
            get { return _shouldShowInTaskbar; }
            set
            {
                _shouldShowInTaskbar = value;
                try
                {
                    // Interlocked.Increment returns the new count, so only the outermost call
                    // (count 1) applies the value. Nested calls just record it. The finally block
                    // decrements on every path, including this early return.
                    if (1 < Interlocked.Increment(ref _InshowInTaskbarCount))
                        return;
                    // The value is applied unless all three hold: unthemed, build 10.0.18362 or
                    // later, and minimized. In that case the window is kept in the taskbar.
                    // Example: an unthemed minimized window on such a build with
                    // MTShowInTaskbar=false still gets ShowInTaskbar=true, and OnSizeChanged hides
                    // it again on restore.
                    if (!(!IsThemed && WinOSVersion >= minWin10VerSepIcons) || !(WindowState == FormWindowState.Minimized))
                    {
                        if (MTLogging.Level(10) && !_shouldShowInTaskbar)
                            Trace.WriteLine(string.Format("ShowInTaskbar DEBUG: MTShowInTaskbar: setting ShowInTaskbar=false for {0}, {1}, WindowState={2}", GetType(), WinID, WindowState), "~INF~");
                        ;
                        // ShowInTaskbar is written only when it differs, so setting the same value
                        // twice does not touch the form.
                        if (ShowInTaskbar != _shouldShowInTaskbar)
                            ShowInTaskbar = _shouldShowInTaskbar;
                    }
                    else if (!ShowInTaskbar)
                        ShowInTaskbar = true;
                }
                finally
                {
                    Interlocked.Decrement(ref _InshowInTaskbarCount);
                }
            }
        }
        #endregion


        #region OnSizeChanged event
        /// <summary>
        /// Acts on state transitions by comparing WindowState with _lastWindowState before that
        /// field is updated. Entering minimized shows the button for a hidden, unthemed window on
        /// the newer builds. Leaving minimized hides it again whenever MTShowInTaskbar is false,
        /// whatever the theme or build. An ObjectDisposedException is logged.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            try
            {
                base.OnSizeChanged(e);
                // base.OnSizeChanged has already run. This return skips the taskbar logic and also
                // the _lastWindowState and LastSize updates.
                if (_InshowInTaskbarCount > 0)
                    return;
                if (WindowState == FormWindowState.Minimized && _lastWindowState != FormWindowState.Minimized)
                {
                    if (!MTShowInTaskbar && !IsThemed && WinOSVersion >= minWin10VerSepIcons)
                    {
                        if (!ShowInTaskbar)
                            ShowInTaskbar = true;
                    }
                }
                else if (WindowState != FormWindowState.Minimized && _lastWindowState == FormWindowState.Minimized)
                {
                    if (!MTShowInTaskbar)
                    {
                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("ShowInTaskbar DEBUG: OnSizeChanged: setting ShowInTaskbar=false for {0}, {1}", GetType(), WinID), "~INF~");
                        ; if (ShowInTaskbar)
                            ShowInTaskbar = false;
                    }
                }
                // Updated only after the transition checks. IsMinimizing, IsRestoring and
                // IsMaximizing therefore report the transition while the handlers run.
                _lastWindowState = WindowState;
                // Only normal-state sizes are kept, so LastSize holds the restore size for the
                // snap code.
                if (!IsMinimized && !IsMaximized)
                    LastSize = this.Size;
            }
            catch (ObjectDisposedException dex)
            {
                MTError.AddError(new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, dex, string.Format("MTManagedWindow.OnSizedChanged ({0}) SafeText={1}", GetType(), this.SafeText)));
            }
        }
        #endregion


        #region window state managementm
        /// <summary>
        /// The WindowState seen by the last full OnSizeChanged run. It starts at the enum default,
        /// Normal.
        /// </summary>
        private FormWindowState _lastWindowState;
        private bool _allowCustActivateHandling;
        private string _safeText;
        private bool _allowAllShow;
        private long _winID;
        private IntPtr _safeHandle;
        private static bool _bringWindowsToFrontWhenActive = true;
        /// <summary>
        /// Interlocked.Increment returns the new value, so the first window gets WinID 2. Zero in
        /// _winID means unassigned.
        /// </summary>
        private static long _nextWinID = 1;

        public FormWindowState LastWindowState
        {
            get { return _lastWindowState; }
        }

        public bool IsMinimizing
        {
            // True only during the size change into minimized, before OnSizeChanged records the
            // new state.
            get { return IsMinimized && _lastWindowState != FormWindowState.Minimized; }
        }


        public bool IsRestoring
        {
            get { return WindowState == FormWindowState.Normal && _lastWindowState != FormWindowState.Normal; }
        }


        public bool IsMaximizing
        {
            // True whenever the window is not minimized and the previous state was maximized,
            // including while it stays maximized.
            get { return !IsMinimized && _lastWindowState == FormWindowState.Maximized; }
        }
        public bool IsWindowsStateChanging
        {
            get { return !(_lastWindowState == WindowState); }
        }
        public static bool BringWindowsToFrontWhenActive
        {
            get { return _bringWindowsToFrontWhenActive; }
            set { _bringWindowsToFrontWhenActive = value; }
        }

        public virtual bool AllowCustActivateHandling
        {
            // Both the per-window flag and the static BringWindowsToFrontWhenActive must be true.
            // This gates the AppActivate calls in WndProc and OnActivated.
            get { return _allowCustActivateHandling && BringWindowsToFrontWhenActive; }
            set { _allowCustActivateHandling = value; }
        }

        /// <summary>
        /// Cached copy of Text that can be read on any thread, used in logs and errors. It is null
        /// until the first text change or load completion.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SafeText
        {
            get { return _safeText; }
            protected set { _safeText = value; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            SafeText = this.Text;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowAllShow
        {
            get
            {
                return _allowAllShow;
            }

            set
            {
                _allowAllShow = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long WinID
        {
            // Assigned lazily with a double-checked lock on this window. The static counter is
            // advanced with Interlocked, so IDs are unique across windows and threads.
            get
            {
                if (_winID == 0)
                {
                    lock (this)
                    {
                        if (_winID == 0)
                            _winID = Interlocked.Increment(ref _nextWinID);
                    }
                }
                return _winID;
            }

        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IntPtr SafeHandle
        {
            // Returns the cached HWND, or IntPtr.Zero before the handle exists or after close or
            // dispose. If the cache is empty, Handle is read either with
            // WinAPI.CheckForIllegalCrossThreadCalls switched off (restored in finally) or through
            // a synchronous UISend. The result is cached for later calls.
            get
            {
                if (_safeHandle == IntPtr.Zero)
                {
                    if (IsHandleCreated && !IsClosed && !IsDisposed)
                    {
                        if (WinAPI.UseNewCrossThreadMethod)
                        {
                            WinAPI.CheckForIllegalCrossThreadCalls = false;
                            try
                            {
                                _safeHandle = Handle;
                            }
                            finally
                            {
                                WinAPI.CheckForIllegalCrossThreadCalls = true;
                            }
                        }
                        else
                        {
                            UISend(new SendOrPostCallback(
                                delegate (object o)
                                {
                                    _safeHandle = Handle;
                                }
                            ));
                        }
                    }
                }
                return _safeHandle;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int DisplayGroup
        {
            // Default group number. Derived windows override it to report another group.
            get
            {
                return 999;
            }
        }


        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLoaded { get; private set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsShown { get; private set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsClosed { get; private set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsClosing { get; set; }


        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsEnabledTS
        {
            // Reads Enabled from any thread. On the UISend path, result stays false when the send
            // fails or the window is closed or disposed. On the other path, an exception is logged
            // and false is returned.
            get
            {
                bool result = false;
                if (WinAPI.UseNewCrossThreadMethod)
                {
                    try
                    {
                        WinAPI.CheckForIllegalCrossThreadCalls = false;
                        result = Enabled;
                    }
                    catch (Exception ex)
                    {
                        var merr = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, string.Format("MTManagedWindow.IsEnabledTS ({0})", GetType()));
                        MTError.AddError(merr);
                    }
                    finally
                    {
                        WinAPI.CheckForIllegalCrossThreadCalls = true;
                    }
                }
                else
                {
                    UISend(new SendOrPostCallback(
                        delegate (object o)
                        {
                            result = Enabled;
                        }
                    ));
                }
                return result;
            }
        }

        /// <summary>
        /// Defaults to false. Until it is set true, GetOnTop and IsPrimaryFocus return false and
        /// BringToFront never focuses. Writing the field directly skips EnableWindow and
        /// UpdateTopmost.
        /// </summary>
        public bool _isFullWinEnabled;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsFullWinEnabled
        {
            get
            {
                return _isFullWinEnabled;
            }

            // Enables or disables the native window through SafeHandle, which is IntPtr.Zero
            // before the handle exists, and then recomputes TopMost from _onTop and this flag.
            set
            {
                _isFullWinEnabled = value;
                WinAPI.EnableWindow(SafeHandle, _isFullWinEnabled);
                UpdateTopmost();
            }
        }

        private bool _isPrimaryFocus;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsPrimaryFocus
        {
            get
            {
                // A window counts as primary focus only while it is also fully enabled.
                return _isPrimaryFocus && _isFullWinEnabled;
            }

            set
            {
                _isPrimaryFocus = value;
            }
        }

        public virtual bool SnapWindowsEnabled { get; set; }
        /// <summary>
        /// Static: pausing turns off snapping for every window at once.
        /// </summary>
        public static bool SnapWindowsPaused { get; set; }
        /// <summary>
        /// Static: also enables the bad-flags debug line in OnPreviewPositionChange.
        /// </summary>
        public static bool IsCoreDeveloper { get; set; }
        public static bool IsDevEnvironment { get; set; }

        private bool _isActive;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsActive
        {
            get
            {
                return _isActive;
            }

            // Repeating the same value is ignored. Only themed windows swap icons, because
            // ShowCaptionPrefix, which CurrentIcon uses, is false for unthemed windows.
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                if (IsThemed) UpdateIcon();
            }
        }

        private bool _showCaptionPrefix;
        public bool ShowCaptionPrefix
        {
            get
            {
                // do not show the caption if form is not themed - small form font borders aredrawn on each side.
                if (IsThemed)
                    return IsActive;
                return false;
            }
        }
        /// <summary>
        /// The StartsWith check keeps repeated calls from stacking the prefix. Unthemed or inactive
        /// windows are left unchanged.
        /// </summary>
        public void AddCaptionPrefix()
        {
            if (ShowCaptionPrefix)
            {
                var txt = this.Text;
                if (!txt.StartsWith(CaptionPrefix))
                    this.Text = CaptionPrefix + this.Text;
            }
        }

        public const string CaptionPrefix = "► ";
        /// <summary>
        /// Static icons shared by all windows, null unless assigned. UpdateIconAction assigns
        /// whichever one CurrentIcon picks, null included.
        /// </summary>
        public static Icon DefaultIcon = null;
        public static Icon ActiveWinIcon = null;

        /// <summary>
        /// Off the UI thread the change is posted, so the method returns before the icon changes,
        /// and exceptions in the callback are logged. On the UI thread it runs inline.
        /// </summary>
        public void UpdateIcon()
        {
            if (InvokeRequired)
            {
                UIPost(new SendOrPostCallback(
                    a =>
                    {
                        try
                        {
                            UpdateIconAction();
                        }
                        catch (Exception ex)
                        {
                            var merr = new Util.MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex);
                            Util.MTError.AddError(merr);
                        }
                    }
                ), null, Actions.Log);
            }
            else
                UpdateIconAction();
        }

        public virtual void UpdateIconAction()
        {
            this.Icon = CurrentIcon;
        }

        public Icon CurrentIcon
        {
            get
            {
                return (ShowCaptionPrefix) ? ActiveWinIcon : DefaultIcon;
            }
        }
        #endregion


        #region window state management
        /// <summary>
        /// Snap range in pixels, shared by all windows, default 10. The SnapDistance setter
        /// silently ignores values outside 1 to 100.
        /// </summary>
        private static int _snapDistance = 10;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public static int SnapDistance
        {
            get
            {
                return _snapDistance;
            }
            set
            {
                if (value < 1 || value > 100)
                    return;
                _snapDistance = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsMinimized
        {
            get
            {
                return this.WindowState == FormWindowState.Minimized;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsMaximized
        {
            get
            {
                return this.WindowState == FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// This setting tells the window to be TopMost - overrides Topmost property. 
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool OnTop
        {
            get
            {
                // Reading goes through GetOnTop, so it returns false while the window is not fully
                // enabled, even right after setting true.
                return GetOnTop();
            }

            set
            {
                // Repeating the same value returns before UpdateTopmost, so nothing is reapplied.
                if (_onTop == value)
                    return;
                _onTop = value;
                UpdateTopmost();
            }
        }
        /// <summary>
        /// Writing this field directly bypasses UpdateTopmost. The change takes effect at the next
        /// UpdateTopmost call.
        /// </summary>
        public bool _onTop;

        private int _formWaitCursorCount;
        /// <summary>
        /// Replacement for base class UseWaitCursor to allow thread safe
        /// asynchronous clients to show WaitCursor on a form.
        /// We leverage the UseWaitCursor method and to handle multiple 
        /// calls at the same time the count variable. 
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FormWaitCursor
        {
            get
            {
                return _formWaitCursorCount > 0;
            }

            set
            {
                try
                {
                    // Calls must be balanced, with each false matched to an earlier true. Only the
                    // 0→1 and 1→0 transitions touch UseWaitCursor. Example: true, true, false
                    // leaves the count at 1 and the cursor on. The next false turns it off.
                    if (value)
                    {
                        if (Interlocked.Increment(ref _formWaitCursorCount) == 1)
                        {
                            base.UseWaitCursor = true;
                        }
                    }
                    else
                    {
                        if (Interlocked.Decrement(ref _formWaitCursorCount) == 0)
                        {
                            base.UseWaitCursor = false;
                        }
                    }

                    // WM_SETCURSOR with this window's handle and HTCLIENT makes the cursor update
                    // at once instead of at the next mouse move. Exceptions, such as cross-thread
                    // errors, are logged.
                    var tempSafeHandle = SafeHandle;
                    WinAPI.SendMessage(SafeHandle, WinAPI.WM_SETCURSOR,
                        new UIntPtr((ulong)(long)tempSafeHandle),
                        (IntPtr)WinAPI.HTCLIENT);
                }
                catch (Exception ex)
                {
                    var merr = new Util.MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex);
                    Util.MTError.AddError(merr);
                }
            }
        }
        #endregion

        #region TOPMOST HANDLING

        /// <summary>
        /// Derived windows can widen or narrow when the window counts as on top. Both OnTop and the
        /// log lines read it.
        /// </summary>
        protected virtual bool GetOnTop()
        {
            return _onTop && _isFullWinEnabled;
        }

        /// <summary>
        /// passedValue, when given, replaces the computed _onTop &amp;&amp; _isFullWinEnabled.
        /// Nothing is done in design mode or on a closed or disposed window. The UISend path is
        /// synchronous and its errors are logged in the callback. Only the two exception types
        /// caught at the end are handled here, and any other type propagates to the caller.
        /// </summary>
        public virtual void UpdateTopmost(bool? passedValue = null)
        {
            try
            {
                if (DesignTimeHelper.IsInDesignMode)
                {
                    return;
                }
                if (IsClosed || IsDisposed) return;

                var newValue = (passedValue != null) ? passedValue.Value : (_onTop && _isFullWinEnabled);
                if (WinAPI.UseNewCrossThreadMethod)
                {
                    try
                    {
                        WinAPI.CheckForIllegalCrossThreadCalls = false;
                        TopMost = newValue;
                        // A cleared TopMost is assigned a second time on this path for themed
                        // windows. The UISend path below also does this for windows flagged
                        // IsJustMTManagedWindow.
                        if (!newValue && IsThemed)
                            TopMost = newValue;
                    }
                    catch (Exception ex)
                    {
                        var merr = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, string.Format("MTManagedWindow.UpdateTopmost ({0})", GetType()));
                        MTError.AddError(merr);
                    }
                    finally
                    {
                        WinAPI.CheckForIllegalCrossThreadCalls = true;
                    }
                }
                else
                    UISend(new SendOrPostCallback(
                        delegate (object o)
                        {
                            try
                            {
                                TopMost = newValue;
                                if (!newValue && (IsThemed || IsJustMTManagedWindow))
                                    TopMost = newValue;
                            }
                            catch (Exception ex)
                            {
                                var merr = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, string.Format("MTManagedWindow.UpdateTopmost ({0})", this.GetType()));
                                MTError.AddError(merr);
                            }
                        }
                    ), null, Actions.Log);
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException ex3)
            {
                MTErrorObj lastError5 = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex3, null);
                MTError.AddError(lastError5);
            }
            catch (System.Reflection.TargetInvocationException ex2)
            {
                MTErrorObj lastError4 = new MTErrorObj(ErrorTypes.Error, Severities.Critical, Actions.Log | Actions.ShowToUser, null, null, ex2, null);
                MTError.AddError(lastError4);
            }
        }
        #endregion

        #region Asynchronous Thread Startup
        /// <summary>
        /// Held by each window thread from just before construction until that window's OnLoad, or
        /// until a failure. As a result, windows created through CreateInThread are constructed and
        /// loaded one at a time.
        /// </summary>
        public static object WinStartupLock = new object();
        /// <summary>
        /// Starts signaled. A synced CreateInThread waits on it, and WaitOne on an AutoResetEvent
        /// consumes the signal. The following Reset keeps it unsignaled until something calls Set.
        /// </summary>
        protected static AutoResetEvent _startupEvent = new AutoResetEvent(true);
        protected bool _syncStartup;
        /// <summary>
        /// Set after the constructor returns, so derived constructors still see null here. It can
        /// be read from OnLoad onward.
        /// </summary>
        protected object PassedParamObj;

        /// <summary>
        /// Creates and displays the window on a new thread (on Mono on the shared UI thread,
        /// UIThreadSyncContext.Shared)
        /// </summary>
        public static bool CreateInThread(Type type, Form owner = null, bool synced = false, bool CatchThreadExceptions = true, object PassedParamObj = null)
        {

            // IsSubclassOf excludes the type itself, so passing typeof(MTManagedWindow) returns
            // false, as does any unrelated type.
            if (!type.IsSubclassOf(typeof(MTManagedWindow)))
                return false;

            // A synced call blocks the caller until the startup event is signaled.
            if (synced)
            {
                _startupEvent.WaitOne();
                _startupEvent.Reset();
            }
            
            ThreadStart start = () =>
            {
                MTManagedWindow w = null;
                try
                {
                    // Blocks while another window thread still holds the lock, that is, until that
                    // window has loaded. Construction errors (no public parameterless constructor,
                    // or a throwing constructor) reach the general catch below, which releases the
                    // lock.
                    Monitor.Enter(WinStartupLock);
                    
                    w = Activator.CreateInstance(type) as MTManagedWindow;
                    if (w != null)
                    {
                        w._syncStartup = synced;
                        w.PassedParamObj = PassedParamObj;
                        // The window's own Closed event runs OnThreadExit, which disposes Paintbox
                        // resources and ends this thread's loop unless the window is on the shared
                        // thread.
                        w.Closed += new EventHandler((sender2, e2) => w.OnThreadExit());
                        // Control.CheckForIllegalCrossThreadCalls is a process-wide static, so
                        // this switches the WinForms cross-thread check off for every control, not
                        // just this window.
                        System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                        // on the shared UI thread (Mono) its loop runs already: the window is not modal there
                        if (PRIRONOR.Util.UIThreadSyncContext.OnShared) w.Show(owner);
                        else w.ShowDialog(owner);
                       // Runs only after ShowDialog returns, that is, after this window has
                       // closed. On the shared path Show returns at once.
                       WinAPI.CheckForIllegalCrossThreadCalls = true;
                    }
                    else
                    {
                        if (w != null)
                        {
                            try
                            {
                                Monitor.Exit(WinStartupLock);
                            }
                            catch (Exception)
                            {
                            }

                        }
                        // The resulting exception reaches the general catch below, which releases
                        // the startup lock if it is still held and logs the error.
                        var ex = new ApplicationException(string.Format("Unable to create new {0} instance", type));
                        ex.Source = "MTManagedWindow.CreateInThread";
                        throw ex;
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    MTErrorObj merr = new MTErrorObj(ErrorTypes.Error, Severities.Critical, Actions.Log | Actions.ShowToUser, null, null, ex,
                        string.Format("MTManagedWindow.CreateInThread: type={0} ABORT", type));
                }
                catch (Exception ex)
                {
                    // IsEntered is true only when this thread still holds the lock, meaning the
                    // failure happened before OnLoad released it. A single Exit matches the single
                    // Enter above.
                    if (Monitor.IsEntered(WinStartupLock))
                    {
                        try
                        {
                            Monitor.Exit(WinStartupLock);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    MTErrorObj merr = new MTErrorObj(ErrorTypes.Error, Severities.Critical, Actions.Log | Actions.ShowToUser | Actions.Log, null, null, ex);
                    MTError.AddError(merr);
                }
            };
            // When RunShared accepts the delegate, no thread is created and true is returned.
            if (PRIRONOR.Util.UIThreadSyncContext.RunShared(start)) return true;
            var thread = new Thread(start);
            // WinForms windows and their COM-based features need a single-threaded apartment
            // thread.
            thread.SetApartmentState(ApartmentState.STA);

            // A newly created Thread has no name, so the thread is always named after the window
            // type, which helps in debuggers.
            if (thread.Name == null)
                thread.Name = type.ToString();
            thread.Start();
            // True means only that the thread started. Whether the window opened is reported on
            // that thread through MTError.
            return true;
        }
        #endregion


        #region Methods and Variables

        /// <summary>
        /// Writes the private Form field "_ownerHandle" through reflection. This depends on the
        /// WinForms implementation having that field, and otherwise InvokeMember throws. The handle
        /// value is not checked.
        /// </summary>
        public void SetOwner(IntPtr OwnerHandle)
        {
            Debug.Assert(true, "MTManagedWindow - Cannot SetOwner to a null handle");
            typeof(Form).InvokeMember(
                "_ownerHandle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.SetField, null, this,
                new object[] { OwnerHandle });
        }

        /// <summary>
        /// Acts only on a created, open, visible window while RegWinManager.DisableBringToFront is
        /// false. Focus is dropped for a window that is not fully enabled. TopMost is toggled and
        /// then restored: initially false goes true then false, and initially true goes false then
        /// true. Either way the window is lifted in the z-order. BringWindowToTop follows.
        /// </summary>
        public virtual void BringToFront(bool Focus = false)
        {
            try
            {
                if (IsHandleCreated && !IsClosed && !IsDisposed)
                {
                    // don't want to let app go inactive...
                    if (Visible)
                    {
                        if(!IsFullWinEnabled)
                            Focus = false;
                        var _initTopMostState = this.TopMost;
                        if (!RegWinManager.DisableBringToFront)
                        {
                            if (Focus)
                            {
                                Activate(); // 644
                            }
                            if (_initTopMostState)
                                TopMost = false; // 643
                            TopMost = true; // 643
                            if (!_initTopMostState)
                                TopMost = _initTopMostState;

                            if (ShowBFTSYNC_Logs && MTLogging.Level(1))
                                Debug.WriteLine(string.Format("MTManagedWindow.BringToFront TopMost changed from {0} to {1} SafeHandle={2} SafeText={3}", _initTopMostState, TopMost, SafeHandle, this.SafeText), "ONTOPTEST");

                            if (MTLogging.Level(100))
                            {
                                Debug.WriteLine(string.Format("{0}.BRINGTOFRONT({1})", this.Text, Focus), "TOPMOST");
                                Debug.WriteLine(string.Format("{0}.Topmost={1}, OnTop={2}({3}), Enabled={4}\t 777", new object[] { this.Text, TopMost, OnTop, _onTop, IsFullWinEnabled }), "TOPMOST");
                            }

                            WinAPI.BringWindowToTop(Handle);
                            if (Focus)
                            {
                                base.Focus();
                            }
                            if (MTLogging.Level(100))
                                Debug.WriteLine(string.Format("Win.BringToFront({0}) Topmost={1} - {2}", Focus, _initTopMostState, this.Text), "TOPMOST");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs both cross-thread check flags, because this method is often reached from
                // non-UI threads.
                MTErrorObj merr = new MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex,
                    string.Format("MTManagedWindow.BringToFront ({0}), CheckForIllegalCrossThreadCalls={1} WinAPI.CheckForIllegalCrossThreadCalls={2}", GetType(),
                    Control.CheckForIllegalCrossThreadCalls, WinAPI.CheckForIllegalCrossThreadCalls));
                MTError.AddError(merr);

                if (WinAPI.CheckForIllegalCrossThreadCalls)
                    Debug.WriteLine("Win.BringToFront CheckForIllegalCrossThreadCalls ISSUE. Stack Trace:\r\n" + MiscUtil.StackTrace, "TOPMOST");
            }
        }
        #region BringToFront Safe
        /// <summary>
        /// Process-wide gate, initially signaled, that lets one BringToFrontSafe call run at a time
        /// across all windows. A waiter gives up after 300 ms and proceeds anyway.
        /// </summary>
        private static AutoResetEvent _bringToFrontEvent = new AutoResetEvent(true);
        /// <summary>
        /// Time and handle of the last caller to pass the gate, used only in the timeout log.
        /// </summary>
        private static DateTime _bringToFrontLastWaitStart = DateTime.MinValue;
        private static IntPtr _bringToFrontLastHandle = IntPtr.Zero;
        /// <summary>
        /// Incremented per call so that log lines from one call can be matched, including inside
        /// the posted callback, where it arrives as o.
        /// </summary>
        private static long BTFCount = 0;
        public static bool ShowBFTSYNC_Logs = false;
        private static long _bringToFrontTimeoutCount = 0;

        /// <summary>
        /// Silently does nothing for a window that is not shown, visible and open, or while
        /// bring-to-front is disabled. On the posted path the gate is released in the callback's
        /// finally on the UI thread, so it stays held until that work runs. On the direct path it
        /// is released in the finally, including the OnlyIfActive early return.
        /// </summary>
        public virtual void BringToFrontSafe(bool Focus = false, bool ResetTopMost = false, bool OnlyIfActive = false, bool forceAsync = false)
        {
            if (IsClosed || !IsHandleCreated || IsDisposed || IsShown == false || Visible == false || RegWinManager.DisableBringToFront)
                return;
            bool useSync = WinAPI.UseNewCrossThreadMethod;
            try
            {
                var callingHandle = Interlocked.Increment(ref BTFCount);
                if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTManagedWindow BTF-SYNC.WaitOne - BEFORE ({0}) - WINDOW: SafeHandle={1} {2}", callingHandle, SafeHandle, SafeText), "~INF~");
                if (!_bringToFrontEvent.WaitOne(300))
                {
                    // After a timeout, useSync is recomputed: an off-thread caller then takes the
                    // direct path with WinAPI cross-thread checks switched off, instead of posting
                    // behind the stalled holder.
                    useSync = base.InvokeRequired && base.IsHandleCreated;
                    var lastTimeoutCount = Interlocked.Increment(ref _bringToFrontTimeoutCount);
                    if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                    {
                        Debug.WriteLine(string.Format("MTManagedWindow BTF-SYNC.WaitOne - TIMED OUT {0}  ({1}) _bringToFrontLastHandle={2}", lastTimeoutCount, callingHandle, _bringToFrontLastHandle), "~WRN~");
                        Debug.WriteLine(string.Format("BRING TO FRONT TIMEOUT: SafeText={0}, OnTop={1}({2}), FEnabled={3}", new object[] { this.SafeText, OnTop, _onTop, IsFullWinEnabled }), "TOPMOST");
                        var mWErr = new Util.MTErrorObj(
                            Util.MTErrorObj.ErrorTypes.Error,
                            Util.MTErrorObj.Severities.Medium,
                            Util.MTErrorObj.Actions.Log,
                            string.Format("MTManagedWindow.BringToFrontSafe TIMEOUT _bringToFrontLastHandle ={0}, WinID={1}, last Lock {2} sec SafeText={3}",
                                                                                         _bringToFrontLastHandle, WinID, ((DateTime.UtcNow - _bringToFrontLastWaitStart).Milliseconds / 1000.0).ToString("##0.00#"), SafeText));
                        Util.MTError.AddError(mWErr);
                    }
                }
                _bringToFrontLastHandle = SafeHandle;
                _bringToFrontLastWaitStart = DateTime.UtcNow;

                if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                    Trace.WriteLine(string.Format("MTManagedWindow BTF-SYNC.WaitOne - AFTER ({0}) SafeHandle={1} ", callingHandle, SafeHandle), "~INF~");
                // forceAsync always posts. Otherwise the call is posted only when the caller is
                // off the UI thread and the direct cross-thread path is not in use.
                if (forceAsync || (!useSync && base.InvokeRequired))
                {
                    SyncContext.Post(
                        new SendOrPostCallback(
                        o =>
                        {
                            try
                            {
                                // Conditions are checked again on the UI thread, because the
                                // window may have closed or the app may have lost activation since
                                // the call was queued.
                                if (((OnlyIfActive == false || RegWinManager.IsAppActivated) && !IsClosed) && !IsDisposed)
                                {
                                    if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                                        Debug.WriteLine(string.Format("MTManagedWindow BTF-CALLING BRING TO FRONT - BEFORE ({0}) SafeHandle={1} TopMost={2} OnTop={3}", o, SafeHandle, TopMost, OnTop), "~INF~");
                                    if (ResetTopMost && OnTop)
                                    {
                                        // double checking...if its supposed to be OnTop, then reset it..sometimes it changes for some reason.
                                        this.TopMost = OnTop;
                                    }
                                    BringToFront(Focus);
                                }
                            }
                            catch (Exception ex)
                            {
                                Util.MTErrorObj merr = new Util.MTErrorObj(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, string.Format("MTManagedWindow.BringToFrontSafe ({0})", GetType()));
                                Util.MTError.AddError(merr);
                            }
                            finally
                            {
                                if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                                    Debug.WriteLine(string.Format("MTManagedWindow BTF-SYNC.SET - BEFORE ({0}) SafeHandle={1} ", o, SafeHandle), "~INF~");
                                _bringToFrontEvent.Set();
                                if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                                    Debug.WriteLine(string.Format("MTManagedWindow BTF-SYNC.SET- AFTER ({0}) SafeHandle={1} ", o, SafeHandle), "~INF~");
                            }
                        }
                        ), callingHandle);
                }
                else
                {
                    try
                    {
                        if (OnlyIfActive && !RegWinManager.IsAppActivated)
                            return;
                        if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                            Debug.WriteLine(string.Format("MTManagedWindow BTF-CALLING BRING TO FRONT SYNC- BEFORE ({0}) SafeHandle={1} ", callingHandle, SafeHandle), "~INF~");
                        if (useSync)
                            WinAPI.CheckForIllegalCrossThreadCalls = false;
                        if (ResetTopMost && OnTop)
                        {
                            // double checking...if its supposed to be OnTop, then reset it..sometimes it changes for some reason.
                            this.TopMost = OnTop;
                        }
                        BringToFront(Focus);
                        if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                            Debug.WriteLine(string.Format("MTManagedWindow BTF-CALLING BRING TO FRONT SYNC- AFTER ({0}) SafeHandle={1} ", callingHandle, SafeHandle), "~INF~");
                    }
                    finally
                    {
                        if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                            Debug.WriteLine(string.Format("MTManagedWindow BTF-SYNC.SET SYNC- BEFORE ({0}) SafeHandle={1} ", callingHandle, SafeHandle), "~INF~");
                        if (useSync)
                            WinAPI.CheckForIllegalCrossThreadCalls = true;
                        _bringToFrontEvent.Set();
                        if (ShowBFTSYNC_Logs && MTLogging.Level(10))
                            Debug.WriteLine(string.Format("MTManagedWindow BTF-SYNC.SET SYNC- AFTER ({0}) SafeHandle={1} ", callingHandle, SafeHandle), "~INF~");
                    }
                }
            }
            catch (ArgumentException ex)
            {
                MTErrorObj merr = new MTErrorObj(ErrorTypes.Error, Severities.Critical, Actions.Log, null, null, ex, string.Format("BringToFront WinID={0}, SafeHandle={1}, SafeText={2}", WinID, SafeHandle, SafeText));
                MTError.AddError(merr);
            }
        }
        #endregion


        /// <summary>
        /// Consecutive InvalidOperationException failures from Send or Post. Any call that does not
        /// throw resets it to zero.
        /// </summary>
        public long PostErrorCount
        {
            get { return _postErrorCount; }
        }
        private long _postErrorCount = 0;
        /// <summary>
        /// Asynchronous method that posts to the UI thread of the MTWindow and tests connection before completing
        /// </summary>
        /// <param name="code"></param>
        /// <param name="state"></param>
        public bool UIPost(Delegate code, object state = null, Actions errorAction = Actions.None)
        {
            if (IsDisposed || IsClosed)
                return false;
            bool result = false;
            if (_firstSyncContext == null) 
                result = _uiSendPost(SyncContext, (SendOrPostCallback)code, true, state, errorAction, true);
            else
            {
                result = _uiSendPost(SyncContext, (SendOrPostCallback)code, true, state, errorAction & Actions.Log, true);
                if (!result)
                    result = _uiSendPost(_firstSyncContext, (SendOrPostCallback)code, true, state, errorAction, false);
            }
            return result;
        }

        /// <summary>
        /// Same flow as the Delegate overload, without the cast.
        /// </summary>
        public bool UIPost(SendOrPostCallback code, object state = null, Actions errorAction = Actions.None)
        {
            if (IsDisposed || IsClosed)
                return false;
            bool result = false;
            if (_firstSyncContext == null)
                result = _uiSendPost(SyncContext, code, true, state, errorAction, true);
            else
            {
                result = _uiSendPost(SyncContext, code, true, state, errorAction & Actions.Log, true);
                if (!result)
                    result = _uiSendPost(_firstSyncContext, code, true, state, errorAction, false);
            }
            return result;
        }

        /// <summary>
        /// Synchronous: the caller blocks until the callback has run on the target context.
        /// Otherwise this is the same primary-then-fallback flow as UIPost.
        /// </summary>
        public bool UISend(Delegate code, object state = null, Actions errorAction = Actions.None)
        {
            if (IsDisposed || IsClosed)
                return false;
            bool result = false;
            if (_firstSyncContext == null)
                result = _uiSendPost(SyncContext, (SendOrPostCallback)code, false, state, errorAction, true);
            else
            {
                result = _uiSendPost(SyncContext, (SendOrPostCallback)code, false, state, errorAction & Actions.Log, true);
                if (!result)
                    result = _uiSendPost(_firstSyncContext, (SendOrPostCallback)code, false, state, errorAction, false);
            }
            return result;
        }

        public bool UISend(SendOrPostCallback code, object state = null, Actions errorAction = Actions.None)
        {
            if (IsDisposed || IsClosed)
                return false;
            bool result = false;
            if (_firstSyncContext == null)
                result = _uiSendPost(SyncContext, code, false, state, errorAction, true);
            else
            {
                result = _uiSendPost(SyncContext, code, false, state, errorAction & Actions.Log, true);
                if (!result)
                    result = _uiSendPost(_firstSyncContext, code, false, state, errorAction, false);
            }
                
            return result;
        }
        /// <summary>
        /// True only means Send or Post returned without throwing. For Post the callback is merely
        /// queued. Success marks the context as tested, which stops OnLoad from replacing it. Only
        /// the two exception types below are turned into false, and any other exception propagates.
        /// </summary>
        private bool _uiSendPost(SynchronizationContext context, SendOrPostCallback code, 
                                bool isPost, object state = null, Actions errorAction = Actions.None, bool primaryContext = true)
        {
            // Captured before the call so the error report shows the handle state at the time of
            // the attempt.
            var hHandleCreated = IsHandleCreated;
            try
            {
                if(isPost)
                    context.Post(code, state);
                else
                    context.Send(code, state);

                _syncContextTested = true;
                Interlocked.Exchange(ref _postErrorCount, 0);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Interlocked.Increment(ref _postErrorCount);
                // A caller's None becomes Log plus ShowToUser. Any explicit action is used as
                // given.
                if (errorAction == Actions.None)
                {
                    errorAction = Actions.Log;
                    if (PostErrorCount > 5)
                        errorAction |= Actions.ShowToUser;
                    errorAction |= Actions.ShowToUser;
                }

                MTErrorObj aex = new MTErrorObj(
                    ErrorTypes.Error,
                    Severities.Medium,
                    errorAction,
                    null,
                    MTErrorObj.GetExceptionDetails(ex, true),
                    ex,
                    string.Format("Type={0}, WinID={1},  isPost={2}, primaryContext={3}, _syncContextTested={4}, IsDisposed={5}, IsClosed={6}, IsHandleCreated={7}, IsLoaded={8}, IsShown={9}, _postErrorCount={10}, SafeHandle={11}, SafeText={12}",
                    GetType(), this.WinID, isPost, primaryContext, _syncContextTested, IsDisposed, IsClosed, hHandleCreated, IsLoaded, IsShown, _postErrorCount, SafeHandle, SafeText));
                MTError.AddError(aex);

                Trace.WriteLine("MTManagedWindow._uiSendPost STACK TRACE:\r\n" + MiscUtil.GetStackTrace(10), "~ERR~");
            }
            catch (InvalidAsynchronousStateException ex)
            {
                // This exception type means the target context's thread can no longer take calls,
                // so the window is removed from the manager. _postErrorCount is not changed here.
                RegWinManager.UnregisterWindow(this);
                if (errorAction == Actions.None)
                {
                    errorAction = Actions.Log;
                    errorAction |= Actions.ShowToUser;
                }
                MTErrorObj aex = new MTErrorObj(
                    ErrorTypes.Error,
                    Severities.Medium, 
                    errorAction, 
                    null, 
                    MTErrorObj.GetExceptionDetails(ex, true), 
                    ex, 
                    string.Format("Type={0}, WinID={1},  isSend={2}, primaryContext={3}, _syncContextTested={4}, IsDisposed={5}, IsClosed={6}, IsHandleCreated={7}, IsShown={8}, SafeHandle={9}, SafeText={10}",
                    GetType(), this.WinID, isPost, primaryContext, _syncContextTested, IsDisposed, IsClosed, hHandleCreated, IsShown, SafeHandle, SafeText));
                MTError.AddError(aex);
            }
            return false;
        }
        public void ThrowIfNotUIThread()
        {
            // if we are on a thread other than the one that called the
            // asynchronous BeginInvoke, then throw an exception
            if (InvokeRequired)
            {
                throw new NonUIThreadException(string.Format("Being called from NON-UI Thread. Handle={0} Text={1}", SafeHandle, SafeText));
            }
        }

        public SynchronizationContext GetSyncContext()
        {
            // Null before the handle exists and after close, so callers cannot marshal onto a
            // window without a live loop.
            if (IsHandleCreated && !IsClosed)
                return SyncContext;
            return null;
        }

        public virtual string HelpCustomContext { get; set; }
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("MTManagedWindow.OnHelpRequested - type={0}, WinID={1}, Text={2}, FOCUS: {3}", this.GetType(), this.WinID, this.Text, (ActiveControl ?? this).Name), "~INF~");
            // The help system sees the request before the base raises HelpRequested.
            // HelpSystem.Current is used without a null check.
            HelpSystem.Current.OnHelpRequested(this, hevent);
            base.OnHelpRequested(hevent);
        }
        #endregion

        #region NC Message handling

        /// <summary>
        /// The debugger steps over this method, so breakpoints in handlers are not interrupted by
        /// message traffic.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void WndProc(ref Message msg)
        {
            switch (msg.Msg)
            {
                case 0x0003: // WM_MOVE
                    base.WndProc(ref msg);
                    break;
                case WinAPI.WM_SYSCOMMAND:
                    switch ((int)msg.WParam)
                    {
                        // A user minimize of a window that is not minimized also minimizes its
                        // connected group, unless all windows are already minimized or the group
                        // is already minimizing or restoring. During startup, shutdown or layout
                        // reload the return skips base.WndProc, so the minimize is swallowed.
                        case WinAPI.SC_MINIMIZE:
                            if (LastWindowState != FormWindowState.Minimized)
                            {
                                if (RegWinManager.App.InStartup || RegWinManager.App.InShutdown || RegWinManager.App.InLayoutReload)
                                    return; // we don't mess with windows during startup or shutdown
                                if (!RegWinManager.App.IsMinimizedAll && !GC_InMinRestoreGroup)
                                    GC_MinimizeGroup(true);
                                if (MTLogging.Level(10))
                                    Trace.WriteLine(string.Format("MTManaged Minimizin? IsMinimizing={0}, IsMinimized={1},  Text={2}", IsMinimizing, IsMinimized, SafeText), "~INF~");
                            }
                            break;
                        case WinAPI.SC_MAXIMIZE:
                        case WinAPI.SC_RESTORE:
                            // Restoring or maximizing from minimized restores the group the same
                            // way. The startup, shutdown and reload return also drops this
                            // command.
                            if (LastWindowState == FormWindowState.Minimized)
                            {
                                if (RegWinManager.App.InStartup || RegWinManager.App.InShutdown || RegWinManager.App.InLayoutReload)
                                    return; // we don't mess with windows during startup or shutdown
                                if (!RegWinManager.App.IsMinimizedAll && !GC_InMinRestoreGroup)
                                    GC_MinimizeGroup(false);
                                if (MTLogging.Level(10))
                                    Trace.WriteLine(string.Format("MTManaged Restoring IsMinimizing={0}, IsMinimized={1},  Text={2}", IsMinimizing, IsMinimized, SafeText), "~INF~");
                            }
                            break;
                    }
                    base.WndProc(ref msg);
                    break;
                // These cases compare the message id itself with the system-command constants. The
                // minimize case only logs and passes the message on.
                case WinAPI.SC_MINIMIZE:
                    if (LastWindowState != FormWindowState.Minimized)
                    {

                        if (MTLogging.Level(10))
                            Trace.WriteLine(string.Format("MTManaged Minimizing? IsMinimizing={0}, IsMinimized={1},  Text={2}", IsMinimizing, IsMinimized, SafeText), "~INF~");
                    }
                    base.WndProc(ref msg);
                    break;
                case WinAPI.SC_MAXIMIZE:
                case WinAPI.SC_RESTORE:
                    if (LastWindowState == FormWindowState.Minimized)
                    {
                        if (MTLogging.Level(10))
                            Trace.WriteLine("MTManaged Window - RWinManager.AllWindowsShow STARTING", "~INF~");
                    }
                    // This case breaks without calling base.WndProc, so a message with this id
                    // never reaches the form.
                    break;
                case WinAPI.WM_NCACTIVATE:
                    if (!EnableAppHandling || DesignTimeHelper.IsInDesignMode)
                    {
                        base.WndProc(ref msg);
                        return;
                    }
                    // Only the activating case (wParam 1) on a fully enabled window with custom
                    // handling allowed, while the app holds focus, tells the manager to activate.
                    if (((int)msg.WParam) == 0x1 && _isFullWinEnabled && AllowCustActivateHandling)
                    {//Activated state is one
                        if (WinAPI.AppIsFocused)
                        {
                            RegWinManager.AppActivate(this);
                        }
                    }
                    msg.Result = new IntPtr(1);
                    base.WndProc(ref msg);
                    break;
                case WinAPI.WM_WINDOWPOSCHANGING:   // used to be able to snap windows when they are moved
                    if (DesignTimeHelper.IsInDesignMode)
                    {
                        base.WndProc(ref msg);
                        return;
                    } 
                    // The handler may rewrite the WINDOWPOS that lParam points to before the base
                    // passes it on, so the system applies the snapped bounds. Its return value is
                    // not used.
                    OnPreviewPositionChange(msg.WParam, msg.LParam);
                    base.WndProc(ref msg);
                    break;
                default:
                    base.WndProc(ref msg);
                    break;
            }

        }
        #endregion


        #region Snap Move Window stuff
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // Only normal-state positions are kept, matching LastSize, so the snap code compares
            // against restore bounds.
            if (!IsMinimized && !IsMaximized)
                LastLocation = this.Location;
        }
        public Point LastLocation { get; private set; }
        public Size LastSize { get; private set; }
        /// <summary>
        /// Reads the proposed bounds from lParam. Nothing changes unless snapping is on, not paused
        /// and the window is loaded, and no state change is under way. It computes the smallest
        /// edge offset against screen working areas and other registered windows, handles group
        /// joining, and writes the adjusted bounds back. The method returns true once it gets that
        /// far, even when nothing moved.
        /// </summary>
        protected virtual bool OnPreviewPositionChange(IntPtr wParam, IntPtr lParam)
        {
            WinAPI.WINDOWPOS windowPos = (WinAPI.WINDOWPOS)Marshal.PtrToStructure(
                                                     lParam, typeof(WinAPI.WINDOWPOS));

            if (!(SnapWindowsEnabled && !SnapWindowsPaused && IsLoaded))
                return false;
            // Treats a zero width, a no-size-and-no-move request, the tested flag bit, or any
            // minimize, maximize or restore transition as a state change, and never snaps those.
            bool windowStateChanging = (windowPos.Width == 0 || ((windowPos.Flags & WinAPI.SWP_NOSIZE) != 0 && (windowPos.Flags & WinAPI.SWP_NOMOVE) != 0)
                                                    || ((windowPos.Flags & 0x8000) != 0 || IsMaximizing || IsMinimizing)
                                                    || IsRestoring);
            if (windowStateChanging)
                return false;
            if (windowPos.Flags > 0x7FFF && IsCoreDeveloper)
                Debug.WriteLine(string.Format("00111 POSPREVIEWCHANGE: BAD FLAGS\t{0} NEWPos:{1} winState={2}, IsMin,Max,Res={3},{4},{5}", Handle, windowPos, WindowState, IsMaximizing, IsMinimizing, IsRestoring), "~INF~");
            // Both the proposed and the current bounds go through the same offset conversion, so
            // edge comparisons use consistent rectangles.
            var sourceRect = PRIRONOR.Util.Win.WinShadowGetOffsetRect(new Rectangle(windowPos.Left, windowPos.Top, windowPos.Width, windowPos.Height), false);
            var thisRect = PRIRONOR.Util.Win.WinShadowGetOffsetRect(new Rectangle(this.Location, this.Size), false);

            var sRect = sourceRect;
            // None is the bit 1, not 0, so side flags are ORed onto it. Example: dragging the left
            // edge from 120 to 100 changes width and Left, which gives None|Left = 3. Code then
            // tests None by equality and the sides by bit.
            ResizeSide resizeSide = ResizeSide.None;

            // find which side is being resized
            if (!(sRect.Width == thisRect.Width))
            {
                if (!(sRect.Left == thisRect.Left))
                    resizeSide |= ResizeSide.Left;
                else if (!(sRect.Right == thisRect.Right))
                    resizeSide |= ResizeSide.Right;
            }
            if (!(sRect.Height == thisRect.Height))
            {
                if (!(sRect.Top == thisRect.Top))
                    resizeSide |= ResizeSide.Top;
                else if (!(sRect.Bottom == thisRect.Bottom))
                    resizeSide |= ResizeSide.Bottom;
            }

            // Each axis starts at snapDistance+1, which means no candidate yet. GetSnapOffset
            // replaces a value only with one of smaller or equal magnitude, so the nearest edge
            // wins. Example with distance 10: start 11, an edge 6 px away gives 6, then one 3 px
            // away gives 3.
            var offsetPoint = new Point(_snapDistance + 1, _snapDistance + 1);

            // The screen under the top-left corner is checked first, then every screen's working
            // area, including that screen again.
            var screen = Screen.FromPoint(new Point(sourceRect.Left, sourceRect.Top));
            var wa = screen.WorkingArea;
            GetSnapOffset(sourceRect, wa, ref offsetPoint, resizeSide);
            var screens = Screen.AllScreens;
            if (screens != null)
            {
                foreach (var sc in screens)
                {
                    GetSnapOffset(sourceRect, sc.WorkingArea, ref offsetPoint, resizeSide);
                }
            }

            var handle = SafeHandle;
            var winlist = RegWinManager.ToList();
            bool connected = false;
            bool notconnected = false;

            // Differences between the proposed bounds and the last normal-state bounds. wasMoved
            // is true when the top-left is unchanged, or when the position change is cancelled by
            // the size change on both axes. Example: Left 100→90 with width 200→210 gives -10 + 10
            // = 0.
            var ptOffset = new Point(windowPos.Left - LastLocation.X, windowPos.Top - LastLocation.Y);
            var szOffset = new Size(windowPos.Width - LastSize.Width, windowPos.Height - LastSize.Height);
            var wasMoved = (ptOffset.X == 0 && ptOffset.Y == 0) || ((ptOffset.X + szOffset.Width  == 0) && (ptOffset.Y + szOffset.Height  == 0));

            foreach (var window in winlist)
            {
                // Skips this window and windows of the FloatingLogoWin type. A window whose
                // rectangle cannot be read is skipped too.
                if (window.Handle != handle && window.Type != "PRIRONOR.FloatingLogoWin")
                {
                    RECT otherRect;
                    if (WinAPI.GetWindowRect(window.Handle, out otherRect))
                    {
                        // When wasMoved is false and no group edit mode is active, windows
                        // connected to this one's group are not used as snap targets.
                        if (!wasMoved && !GroupConnector.GroupJoinMode && !GroupConnector.GroupModifyMode && 
                            GC_IsConnected(window.Win))
                            continue;


                        var otherWindowRect = PRIRONOR.Util.Win.WinShadowGetOffsetRect(otherRect.ToRect(), false);
                        if (GetSnapOffset(sourceRect, otherWindowRect, ref offsetPoint, resizeSide))
                        {
                            connected = true;
                            // Only a snap whose overlap with the other window exceeds 2 px, and is
                            // at least the overlap measured by these expressions for the current
                            // bounds, may join the groups, and only in group join mode.
                            if (  (otherWindowRect.XOverlap(sourceRect) > 2 && otherWindowRect.XOverlap(sourceRect) >= otherWindowRect.XOverlap(thisRect)) ||
                                    (otherWindowRect.YOverlap(sourceRect) > 2 && otherWindowRect.YOverlap(sourceRect) >= otherWindowRect.XOverlap(thisRect)))
                            {
                                if (GroupConnector.GroupJoinMode && GC_ConnectForm(window.Win))
                                {
                                    var dt = DateTime.UtcNow;
                                    if (MTLogging.Level(10) && Debugger.IsAttached)
                                    {
                                        Debug.WriteLine(
                                            $"{dt} WIN PreviewPosChange - {this.SafeText} CONNECTED to {window.Win.SafeText} - OffsetPoint X:{offsetPoint.X}\tY:{offsetPoint.Y}, resizeSide={resizeSide}");
                                    }
                                }
                            }
                        }
                        else
                        {
                            notconnected = true;
                        }
                    }
                }
            }
            // In join mode, if at least one window was checked and none gave a snap, this window
            // leaves its group.
            if (GroupConnector.GroupJoinMode && notconnected && !connected)
            {
                if (GC_DisconnectForm(this))
                {
                    if (MTLogging.Level(10) && Debugger.IsAttached)
                        Debug.WriteLine(
                            $"{DateTime.UtcNow} WIN PreviewPosChange - {SafeText} DISCONNECTED FROM Group - OffsetPoint X:{offsetPoint.X}\tY:{offsetPoint.Y}, resizeSide={resizeSide}");
                }
            }
            // Any axis still above the snap distance found no candidate and is zeroed, so it is
            // left as the system proposed.
            if (offsetPoint.X > _snapDistance)
                offsetPoint.X = 0;
            if (offsetPoint.Y > _snapDistance)
                offsetPoint.Y = 0;
            if (offsetPoint.X != 0 || offsetPoint.Y != 0)
            {
                // A left resize moves the left edge and shrinks the width by the same amount, so
                // the right edge stays put. A right resize changes only the width.
                if((resizeSide & ResizeSide.Left) > 0)
                {
                    windowPos.Left += offsetPoint.X;
                    windowPos.Width -= offsetPoint.X;
                }
                else if((resizeSide & ResizeSide.Right) > 0)
                {
                    windowPos.Width += offsetPoint.X;
                }
                if ((resizeSide & ResizeSide.Top) > 0)
                {
                    windowPos.Top += offsetPoint.Y;
                    windowPos.Height -= offsetPoint.Y;
                }
                else if ((resizeSide & ResizeSide.Bottom) > 0)
                {
                    windowPos.Height += offsetPoint.Y;
                }
                else if (resizeSide == ResizeSide.None) // didn't change size, just moved
                {
                    windowPos.Left += offsetPoint.X;
                    windowPos.Top += offsetPoint.Y;
                }
                // Writes the changed structure back into the caller's WINDOWPOS, which is what
                // base.WndProc then uses.
                Marshal.StructureToPtr(windowPos, lParam, true);
            }
            return true;
        }
        [Flags]
        private enum ResizeSide
        {
            None = 1,
            Left = 2,
            Right = 4,
            Top = 8,
            Bottom = 16
        }
        /// <summary>
        /// Horizontal candidates are considered only when the vertical ranges come within
        /// snapDistance of each other, and vertical candidates likewise. Each candidate is the
        /// target edge minus the source edge, the amount to add to the source. Example: source.Left
        /// 205, target.Right 200, current 11 gives |−5| ≤ 11, so X = -5, which abuts the windows.
        /// Later checks win ties.
        /// </summary>
        private bool GetSnapOffset(Rectangle source, Rectangle target, ref Point currentOffset, ResizeSide resizeSide)
        {
            bool snapped = false;
            if (source.Bottom >= target.Top - _snapDistance && source.Top <= target.Bottom + _snapDistance)
            {
                // Left-edge candidates apply only to a plain move or a left-side resize. The first
                // aligns to the target's right edge (abutting), and the third aligns left edges.
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Left) > 0) && (Math.Abs(target.Right - source.Left) <= Math.Abs(currentOffset.X)))
                {
                    currentOffset.X = target.Right - source.Left;
                    snapped = true;
                }
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Right) > 0) && (Math.Abs(target.Left - source.Right) <= Math.Abs(currentOffset.X)))
                {
                    currentOffset.X = target.Left - source.Right;
                    snapped = true;
                }
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Left) > 0) && (Math.Abs(source.Left - target.Left) <= Math.Abs(currentOffset.X)))
                {
                    currentOffset.X = target.Left - source.Left;
                    snapped = true;
                }
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Right) > 0) && (Math.Abs(target.Right - source.Right) <= Math.Abs(currentOffset.X)))
                {
                    currentOffset.X = target.Right - source.Right;
                    snapped = true;
                }
            }
           
            if (source.Right >= target.Left - _snapDistance && source.Left <= target.Right + _snapDistance)
            {
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Top) > 0) && (Math.Abs(target.Bottom - source.Top) <= Math.Abs(currentOffset.Y)))
                {
                    currentOffset.Y = target.Bottom - source.Top;
                    snapped = true;
                }
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Bottom) > 0) && (Math.Abs(target.Top - source.Bottom) <= Math.Abs(currentOffset.Y)))
                {
                    currentOffset.Y = target.Top - source.Bottom;
                    snapped = true;
                }
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Top) > 0) && (Math.Abs(target.Top - source.Top) <= Math.Abs(currentOffset.Y)))
                {
                    currentOffset.Y = target.Top - source.Top;
                    snapped = true;
                }
                if ((resizeSide == ResizeSide.None || (resizeSide & ResizeSide.Bottom) > 0) && (Math.Abs(target.Bottom - source.Bottom) <= Math.Abs(currentOffset.Y)))
                {
                    currentOffset.Y = target.Bottom - source.Bottom;
                    snapped = true;
                }
            }
            // True if this target replaced either offset, even if a previous target had already
            // found a closer value on the other axis.
            return snapped;
        }
        #endregion

        #region On Closin/Closed Methods
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Once closed, the base is not called, so FormClosing handlers do not run a second
            // time.
            if (IsClosed)
                return;
            try
            {
                IsClosing = true;
                base.OnFormClosing(e);
            }
            finally
            {
                if (e.Cancel)
                    IsClosing = false;
            }
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // The return still runs the finally below, so base.OnFormClosed is called even on
                // a repeated close, with IsClosed reassigned true.
                if (IsClosed)
                    return;
                if (!DesignTimeHelper.IsInDesignMode)
                {
                    RegWinManager.UnregisterWindow(this);
                    GC_DisconnectForm(this);
                    if (MTLogging.Level(10))
                        Trace.WriteLine(string.Format("MTManagedWindow: CLOSED {0}, WinID={1}, Handle={2} Window : {3}", this.GetType(), WinID, SafeHandle, this.Text), "~INF~");
                }
            }
            finally
            {
                // Set before the base raises FormClosed, so those handlers already see the window
                // as closed and UIPost and UISend refuse work.
                IsClosed = true;
                base.OnFormClosed(e);
            }
        }
        #endregion
       
        #region On Activated/deactivated event handlers
        protected override void OnActivated(EventArgs e)
        {
            if (DesignTimeHelper.IsInDesignMode)
            {
                base.OnActivated(e);
                return;
            }
            if (MTLogging.Level(100))
                Debug.WriteLine(string.Format("Win.Activated, CALLED:  WinAPI.AppIsFocused={0}, Form: {1}", WinAPI.AppIsFocused, this.Name), "~INF~");
            // Nothing manager-related happens until the window can take focus and OnShown has run.
            // After that, captions are refreshed on every activation, whatever EnableAppHandling
            // is.
            if (CanFocus && IsShown)
            {
                RegWinManager.FixWinCaptions();

                if (!EnableAppHandling)
                {
                    base.OnActivated(e);
                    return;
                }
                if (WinAPI.AppIsFocused && AllowCustActivateHandling)
                {
                    RegWinManager.AppActivate(this);
                }
            }
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            if (DesignTimeHelper.IsInDesignMode)
            {
                base.OnDeactivate(e);
                return;
            }
            // Captions are refreshed on every deactivation outside design mode, before the
            // EnableAppHandling check.
            RegWinManager.FixWinCaptions();

            if (!this.EnableAppHandling)
            {
                base.OnDeactivate(e);
                return;
            }

            if (MTLogging.Level(100))
                Debug.WriteLine(string.Format("MTManagedWindow.OnDeactivate CALLED:  Form={0} WinAPI.AppIsFocused={1}, CanFocus={2}, this.Visible={3}, this.WindowState={4}",
                                     this.Name, WinAPI.AppIsFocused, this.CanFocus, this.Visible, this.WindowState), "~INF~");
            if (CanFocus)
            {
                // Deactivation is reported for a visible window unless the app still has focus and
                // the window is minimized. Example: minimizing while the app stays focused does
                // not call AppDeactivate.
                if (Visible && (!WinAPI.AppIsFocused || WindowState != FormWindowState.Minimized))
                {
                    RegWinManager.AppDeactivate();
                }
            }
            base.OnDeactivate(e);
        }

        #region Connect Window to Group Methods
        /// <summary>
        /// If this window has no connector, it adopts the other form's connector or creates a new
        /// one. Both forms are then connected to this one. The second call is written first in the
        /// expression, so it always runs, and the result is true if either connection reported
        /// true.
        /// </summary>
        public bool GC_ConnectForm(MTManagedWindow form)
        {
            if (GConnector == null)
            {
                if (form.GConnector == null)
                    GConnector = new GroupConnector();
                else
                    GConnector = form.GConnector;
            }
            var connected = GConnector.ConnectForm(this);
            connected = GConnector.ConnectForm(form) || connected;
            return connected;
        }

        /// <summary>
        /// Delegates to the connector, and returns false when this window was never connected.
        /// </summary>
        public bool GC_DisconnectForm(MTManagedWindow form)
        {
            if (GConnector == null)
                return false;
            return GConnector.DisconnectForm(form);
        }

        public bool GC_IsConnected(MTManagedWindow form)
        {
            if (GConnector == null)
                return false;
            return GConnector.IsConnected(form);
        }

        public bool GC_InMinRestoreGroup
        {
            get
            {
                if (GConnector == null)
                    return false;
                return GConnector.InMinRestoreGroup;
            }
        }
        /// <summary>
        /// True minimizes the group and false restores it, as WndProc passes for SC_MINIMIZE and
        /// for SC_RESTORE or SC_MAXIMIZE. It returns false when there is no connector.
        /// </summary>
        public bool GC_MinimizeGroup(bool value)
        {
            if (GConnector == null)
                return false;
            return GConnector.MinimizeGroup(this, value);
        }


        #endregion
        #endregion
    }
}
