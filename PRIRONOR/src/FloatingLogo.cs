/*
 * Keeps a small floating logo window and a dashboard window docked side by side, and runs a
 * notification-area icon and menu for the app. The constructor starts the logo on a UI thread.
 * When the logo loads, it captures that thread's synchronization context, marks itself ready and
 * posts the creation of the dashboard, whose Load handler later marks the dashboard ready. Almost
 * all cross-thread work goes through UIPost, which does nothing until the logo is ready and
 * nothing after it closes. Logo location, docking direction and dashboard visibility move in and
 * out through MTLayoutLogo objects via LayoutParams. The LogoClosing flag and the app's shutdown
 * flags decide whether a close request really closes, only minimises, or is cancelled.
 */
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Text;
using PRIRONOR.RegWin;

namespace PRIRONOR
{

    public partial class FloatingLogo : IUIThreading, PRIRONOR.Config.IContentWin
    {
        #region Private Fields

        /// <summary>
        /// Last layout stored through the LayoutParams setter. The IsDashboardReady setter reads
        /// its DashShown when the dashboard comes up, and every new MTDashboard is built from it.
        /// It starts as null, because default of a class type is null.
        /// </summary>
        protected MTLayoutBase _layoutParams = default(MTLayoutLogo);
        /// <summary>
        /// Backing flags for IsLogoReady and IsDashboardReady. They are only changed through those
        /// setters, so that IsReadyChanged fires when the combined state flips.
        /// </summary>
        private bool _isLogoReady;
        private bool _isDashboardReady;
        /// <summary>
        /// Requested values kept on this object. They are pushed to the windows when those are
        /// ready, and applied at load time otherwise (Logo_Load applies _topMost, DashboardInit
        /// applies _showInTaskbar).
        /// </summary>
        private bool _visible = true;
        private bool _showInTaskbar = true;
        private bool _topMost = true;
        /// <summary>
        /// Logo position used while the logo window does not exist. Before the logo loads, it holds
        /// the position asked for. After the logo closes, Logo_FormClosed copies the logo's last
        /// position here.
        /// </summary>
        private Point _location = new Point();
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// One-shot permission for the dashboard to really close. Dashboard_FormClosing clears it
        /// after reading it, so each close that must not be turned into a minimise needs it set
        /// again.
        /// </summary>
        public bool AllowDashboardClose { get; set; } = false;
        /// <summary>
        /// Raised while code is moving the dashboard, so that the dashboard's Move and SizeChanged
        /// handlers do not move the logo back in response. Without it, PositionDashboard and
        /// PositionLogo would trigger each other. _showDashboard raises it early, and the finally
        /// block of PositionDashboard clears it.
        /// </summary>
        private bool InPositionDashboard = false;
        /// <summary>
        /// UTC time of the last BringToFront done by PositionLogo. It limits those calls to one
        /// every two seconds while the dashboard is dragged or resized.
        /// </summary>
        private DateTime _lastPositionLogoBrintToFront = DateTime.MinValue;
        /// <summary>
        /// Set by Close or by an accepted Logo_FormClosing. Once true, dashboard close requests are
        /// no longer cancelled, and dashboard move and size events stop docking the logo.
        /// </summary>
        private bool LogoClosing = false;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private SynchronizationContext _syncContext = null;
        private TaskScheduler _uiTaskScheduler = null;
        /// <summary>
        /// Counts InvalidOperationException failures in UIPost and UISend. It is changed with
        /// Interlocked because those methods are called from any thread.
        /// </summary>
        private long _postErrorCount = 0;
        /// <summary>
        /// Debounces taskbar flashing: each request restarts a 100 ms timer, so a burst of requests
        /// flashes once.
        /// </summary>
        private MTDelayedAction DelayedFlashIcon = null;
        private MTThemedContextMenu _notifyPopupMenu = null;
        public MTDashboard Dashboard = null;
        private FloatingLogoWin Logo = null;
        /// <summary>
        /// Side of the dashboard on which the logo sits. Right means the logo is past the
        /// dashboard's right edge, Left means past its left edge; Above aligns the two top edges,
        /// Below aligns the two bottom edges. Both docking methods may change it when the preferred
        /// side does not fit on screen.
        /// </summary>
        private ToolStripDropDownDirection LogoToDashDirection = ToolStripDropDownDirection.BelowRight;
        /// <summary>
        /// Logo location recorded the last time the dashboard was hidden or minimised; an empty
        /// point means none is recorded. On the next hide, a different location makes ShowLocator
        /// point out where the logo went. A user drag or the close button resets it to empty.
        /// </summary>
        private Point _lastDashHideLogoLocation = new Point();

        #endregion Public Properties

        #region Public Constructors

        public FloatingLogo() : this(null)
        { }

        /// <summary>
        /// The parameterless constructor passes null here, which selects GetDefaultLayout.
        /// </summary>
        public FloatingLogo(MTLayoutLogo newLayout)
        {
            // 100 ms debounce delay for FlashTaskbarIcon; the two strings are the action's names.
            DelayedFlashIcon = new MTDelayedAction(100, "FloatingLogo.FlashIcon", "FloatingLogo.FlashIcon");
            // Gives the delayed action the logo thread's context, or null once the logo is closed.
            DelayedFlashIcon.GetSyncContext = GetSyncContext;
            DelayedFlashIcon.ErrorAction = MTErrorObj.Actions.Log;
            // Starts the logo thread before the layout is applied. While the logo has not loaded,
            // the Location setter only stores into _location, and Logo_Load then copies that into
            // the window.
            CreateWinInThread();

            if (newLayout == null) newLayout = GetDefaultLayout();
            if (newLayout != null) LayoutParams = newLayout;
        }
        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns saved settings for the next free dashboard slot with symbol "**NA**", or builds
        /// a default layout. The default puts the logo 100 px in from the right edge of the primary
        /// working area and 25 px above its middle. Example: a 1920x1040 working area at the origin
        /// gives (1920-100, 1040/2-25) = (1820, 495).
        /// </summary>
        public static MTLayoutLogo GetDefaultLayout()
        {
            string formSettingsName = MTSettings.GetNextAvailableFormSettings(typeof(MTDashboard), "**NA**");
            // The "as" cast yields null when the saved entry is missing or is another layout type,
            // and both cases fall through to the default.
            MTLayoutLogo settings = MTSettings.GetWindowSettings(formSettingsName) as MTLayoutLogo;
            if (settings == null)
            {
                Rectangle sa = Screen.PrimaryScreen.WorkingArea;
                Point defaultLogoLocation = new Point(sa.Left + sa.Width - 100, sa.Top + sa.Height / 2 - 25);
                settings = new MTLayoutLogo() { Type = typeof(FloatingLogo), Symbol = new MTSymbol("**NA**"), InstanceID = 0, LogoLocation = defaultLogoLocation};
            }
            return settings;
        }
        /// <summary>
        /// The getter builds a new snapshot from live window state on every read. The setter
        /// applies the value and stores the normalised MTLayoutLogo that SetParams returns.
        /// </summary>
        public MTLayoutBase LayoutParams
        {
            get
            {
                return GetParams();
            }
            set
            {
                _layoutParams = SetParams(value);
            }
        }

        /// <summary>
        /// When the dashboard is ready, the snapshot starts from the dashboard's own layout, so its
        /// placement data is kept. The three logo fields are then overwritten from live state. Any
        /// exception is logged and null is returned.
        /// </summary>
        protected MTLayoutBase GetParams()
        {
            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo - GetParams() STARTED", "~INF~");

                MTLayoutLogo nowParams = null;
                if (IsDashboardReady) nowParams = Dashboard.LayoutParams as MTLayoutLogo;
                else nowParams = new MTLayoutLogo(); ;

                nowParams.LogoLocation = this.Location;
                nowParams.LogoToDashDirection = this.LogoToDashDirection;
                nowParams.DashShown = this.DashboardVisible;

                if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo - GetParams() FINISHED", "~INF~");
                return nowParams;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            return null;
        }
        /// <summary>
        /// Copies the same three live logo fields as GetParams into a layout object owned by the
        /// caller; null is ignored.
        /// </summary>
        public void SaveLogoParams(MTLayoutLogo _localParams)
        {
            if (_localParams != null)
            {
                _localParams.LogoLocation = this.Location;
                _localParams.LogoToDashDirection = this.LogoToDashDirection;
                _localParams.DashShown = this.DashboardVisible;
            }

        }

        /// <summary>
        /// Sends the whole layout to a ready dashboard, then applies or fills in the logo part. An
        /// MTLayoutLogo drives the logo's location and side; a plain MTLayoutBase is wrapped in a
        /// new MTLayoutLogo filled from current state. Null gives null, and any exception is logged
        /// and also gives null.
        /// </summary>
        protected MTLayoutBase SetParams(MTLayoutBase value)
        {
            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo - SetParams() STARTED", "~INF~");

                MTLayoutLogo newLogoParams = value as MTLayoutLogo;

                if (this.IsDashboardReady)
                    Dashboard.LayoutParams = value;

                if (newLogoParams != null)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo - SetParams() LOGO LOCATION={newLogoParams.LogoLocation}, DASH.normalPosition={newLogoParams.WinPlacement.normalPosition}, {newLogoParams.WinPlacement.showCmd}", "~INF~");
                    Location = newLogoParams.LogoLocation;
                    LogoToDashDirection = newLogoParams.LogoToDashDirection;
                    
                    // Only a ready dashboard can be shown or hidden. Before that, the
                    // IsDashboardReady setter applies DashShown from _layoutParams instead.
                    if (this.IsDashboardReady)  DashboardVisible = newLogoParams.DashShown;
                }
                else if (value != null)
                {
                    newLogoParams = new MTLayoutLogo(value);
                    newLogoParams.LogoLocation = this.Location;
                    newLogoParams.LogoToDashDirection = this.LogoToDashDirection;

                    newLogoParams.DashShown = this.DashboardVisible;
                }

                if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo - SetParams() FINISHED", "~INF~");
                return newLogoParams;

            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
            return null;
        }

        /// <summary>
        /// Stores the flag and, when the logo exists, posts it to the logo thread. The posted code
        /// reads _visible when it runs, so quick successive changes end at the latest value.
        /// AllowAllShow is set to the same value as Visible.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                if (IsLogoReady)
                {
                    UIPost(
                        new SendOrPostCallback(a =>
                        {
                            Logo.Visible = _visible;
                            Logo.AllowAllShow = _visible;
                        }));
                }
            }
        }

        /// <summary>
        /// Applied to the dashboard rather than the logo; the dashboard is also the window that
        /// GetTaskbarWinHandle and FlashTaskbarIcon use. Before the dashboard is ready,
        /// DashboardInit applies the stored value.
        /// </summary>
        public bool ShowInTaskbar
        {
            get { return _showInTaskbar; }
            set
            {
                _showInTaskbar = value;
                if (IsDashboardReady)
                {
                    UIPost(
                        new SendOrPostCallback(a =>
                        {
                            Dashboard.MTShowInTaskbar = _showInTaskbar;
                        }));
                }
            }
        }

        /// <summary>
        /// Affects only the logo window. The dashboard's on-top state is handled in _showDashboard
        /// and DashboardInit.
        /// </summary>
        public bool TopMost
        {
            get { return _topMost; }
            set
            {
                _topMost = value;
                if (IsLogoReady)
                {
                    UIPost(
                        new SendOrPostCallback(a =>
                        {
                            Logo.TopMost = _topMost;
                        }));
                }
            }
        }

        /// <summary>
        /// Reads and writes the live logo window when it exists, and _location otherwise. The
        /// setter does not post to the UI thread.
        /// </summary>
        public Point Location
        {
            get
            {
                if (!IsLogoReady) return _location;
                return Logo.Location;
            }
            set
            {
                if (IsLogoReady)
                {
                    Logo.Location = value;
                }
                else
                    _location = value;
            }
        }

        /// <summary>
        /// Logo bounds on screen, or an empty rectangle at (0,0) when the logo is not ready.
        /// Docking, ShowLocator and both location helpers read it.
        /// </summary>
        public Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = new Rectangle();
                if (IsLogoReady)
                {
                    r.Location = this.Logo.Location;
                    r.Size = this.Logo.Size;
                }
                return r;
            }
        }

        public Size Size
        { get
            {
                if (IsLogoReady) return Logo.Size;
                return new Size();
            }
        }

        /// <summary>
        /// Runs the logo on the shared UI thread when RunShared accepts it. Otherwise it starts a
        /// dedicated STA thread, which Windows Forms requires, with the configured priority. It
        /// returns true in both cases.
        /// </summary>
        public bool CreateWinInThread()
        {
            if (UIThreadSyncContext.RunShared(FloatingLogoWinInThread)) return true;
            Thread t = new Thread(FloatingLogoWinInThread);

            // The apartment state has to be set before Start; it cannot be changed afterwards.
            t.SetApartmentState(ApartmentState.STA);
            if (t.Name == null) t.Name = "FloatingLogo";
            t.Priority = MTSettings.WinThreadPriority;
            t.Start();
            return true;
        }
        #region Events

        public event EventHandler IsReadyChanged;
        private void OnIsReadyChanged(EventArgs e)
        {
            IsReadyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// True only when both windows exist. Methods that touch both windows check this first.
        /// </summary>
        public bool IsReady { get { return IsLogoReady && IsDashboardReady; } }

        public bool IsLogoReady
        {
            get
            {
                return _isLogoReady;
            }

            set
            {
                // Readiness is read before the change, so the event fires only when the combined
                // state flips. Example: with the dashboard already ready, the logo becoming ready
                // takes IsReady from false to true and raises IsReadyChanged. With the dashboard
                // not ready, it raises nothing.
                bool wasReady = IsReady;
                if (_isLogoReady != value)
                {
                    _isLogoReady = value;
                    if (wasReady != IsReady)
                        OnIsReadyChanged(EventArgs.Empty);
                }
            }
        }

        public bool IsDashboardReady
        {
            get
            {
                return _isDashboardReady;
            }

            set
            {
                // Same before-and-after comparison as IsLogoReady, so IsReadyChanged reflects both
                // flags together.
                bool wasReady = IsReady;
                if (_isDashboardReady != value)
                {
                    _isDashboardReady = value;
                    if (wasReady != IsReady)
                        OnIsReadyChanged(EventArgs.Empty);

                    // When the dashboard becomes ready, it is shown or minimised to match the
                    // DashShown value in the stored layout, when _layoutParams holds an
                    // MTLayoutLogo.
                    if (IsDashboardReady && _layoutParams is MTLayoutLogo)
                            DashboardVisible = (_layoutParams as MTLayoutLogo).DashShown;
                }
            }
        }

        /// <summary>
        /// Asynchronous calls post the work to the logo thread. Synchronous calls run on the
        /// calling thread; _showDashboard and PositionLogo use that path and are already on the UI
        /// thread.
        /// </summary>
        public void BringToFront(bool Async = true)
        {
            if (!IsReady) return;   // because it depends on both windows

            if (Async)
            {
                UIPost(new SendOrPostCallback(a =>
                {
                    Logo.BringToFront(false);
                }));
            }
            else
                Logo.BringToFront(false);
        }

        /// <summary>
        /// Does nothing without a dashboard. Every call restarts the 100 ms DelayedFlashIcon timer
        /// and replaces the pending action, so only the last call's numTimes is used.
        /// </summary>
        public void FlashTaskbarIcon( uint numTimes = 0)
        {
            if (!IsDashboardReady) return;
            DelayedFlashIcon.ActionDelayedRestart(() =>
                    {
                        FlashWindow.Flash(Dashboard, numTimes);
                    }, true);
        }

        /// <summary>
        /// Runs only when ShowWinLocator is on. A visible logo gets a red ring centred on it: inner
        /// radius half its width, outer radius 1.5 times its width (a 50 px logo gives 25 and 75).
        /// A hidden logo makes the locator point at the dashboard instead.
        /// </summary>
        public void ShowLocator()
        {
            if (MTSettings.ShowWinLocator)
            {
                if (Visible)
                    UIPost(new SendOrPostCallback(a =>
                    {
                        Shared.Blink.Show(DisplayRectangle.Center(), innerRadius: Size.Width / 2, outerRadius: (int)(Size.Width * 1.5), color: Color.Red);
                    }));
                else if (IsDashboardReady)
                    MTSettings.ShowWindowLocator(Dashboard);
            }
        }
        /// <summary>
        /// Opens the dashboard popup. With no form it opens at the mouse pointer over the
        /// dashboard. With a form, it anchors just inside the top-right corner of the form's
        /// visible rectangle (the window shadow is left out) and below its title or ribbon area.
        /// </summary>
        public void ShowDashboardDropdown(Form form)
        {
            Point location = Cursor.Position;
            if (form == null)
            {
                form = Dashboard;
            }
            else
            {
                Rectangle formDsply = Util.Win.WinShadowGetOffsetRect(new Rectangle(form.Location, form.Size), false);
                location = formDsply.Location;
                // The anchor is 2 px in from the right edge. Example: visible bounds starting at
                // x=100 with width 800 give x = 100 + 800 - 2 = 898.
                location.X += formDsply.Width - 2;
                bool gotCoord = false;
                if (form is MTContentWindow)
                {
                    MTContentWindow mtWin = form as MTContentWindow;
                    {
                        if (mtWin.Ribbon != null)
                        {
                            // A hidden or minimised ribbon moves the anchor down by the ribbon
                            // height minus 5. A shown, expanded ribbon moves it down a fixed 44
                            // px.
                            if (!mtWin.RibbonShown || mtWin.RibbonMinimized)
                                location.Y += mtWin.Ribbon.Height - 5;
                            else if (!mtWin.RibbonMinimized)
                                location.Y += 44;           // standard height with tabs shown
                            gotCoord = true;
                        }
                    }
                }
                // Forms without a ribbon, including any form that is not an MTContentWindow, move
                // the anchor down a fixed 25 px.
                if (!gotCoord) location.Y += 25;
            }

            DashboardUC.Show(form, location);
        }
        /// <summary>
        /// Called from any thread. When called off the dashboard thread, it posts _showDashboard
        /// with the tab as the callback state. Errors are logged rather than thrown.
        /// </summary>
        public void ShowDashboard(DashboardTab tabValue = DashboardTab.None)
        {
            try
            {
                if (!IsDashboardReady) return;
                if (Dashboard.InvokeRequired)
                {
                    UIPost(new SendOrPostCallback(_showDashboard), tabValue);
                    return;
                }
                _showDashboard(tabValue);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
        /// <summary>
        /// The state argument arrives boxed. Anything that is not a DashboardTab, including null
        /// from a direct call, selects DashboardTab.None.
        /// </summary>
        private void _showDashboard(object dummy = null)
        {
            try
            {
                if (!IsDashboardReady) return;
                DashboardTab tabValue = DashboardTab.None;
                if (dummy is DashboardTab)
                    tabValue = (DashboardTab)dummy;
                #region Dashboard Show

                // Set before restoring and raising the dashboard, so the Move and SizeChanged
                // events those cause do not move the logo. PositionDashboard's finally block
                // clears it again.
                InPositionDashboard = true;
                BringToFront(false);
                if (Dashboard.WindowState != FormWindowState.Normal)
                    Dashboard.WindowState = FormWindowState.Normal;
                // Setting TopMost to true and then back to the dashboard's own OnTop value lifts
                // the window to the top of the z-order but keeps its configured on-top setting.
                Dashboard.TopMost = true;
                Dashboard.TopMost = Dashboard.OnTop;
                Dashboard.Visible = true;
                // The dashboard is docked beside the logo only after it is restored and visible,
                // and before it is activated and switched to the requested tab.
                PositionDashboard();
                Dashboard.Activate();

                Dashboard.ShowTab(tabValue);
                #endregion
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }

        /// <summary>
        /// Hides the dashboard by minimising it, never by closing it. If the logo has moved since
        /// the last hide, it blinks the locator, then records the logo's current location.
        /// </summary>
        public void HideDashboard()
        {
            if (!IsDashboardReady) return;
            if (Dashboard.InvokeRequired)
            {
                UIPost(new SendOrPostCallback(a =>
                {
                    // Readiness is checked again on the UI thread, because the dashboard may have
                    // closed between posting and running.
                    if (!IsDashboardReady)
                    {
                        return;
                    }
                    
                        Dashboard.WindowState = FormWindowState.Minimized;
                        // Example: the dashboard was hidden with the logo at (1820,495). Moving
                        // the dashboard then docks the logo at (900,300). The next hide sees a
                        // different non-empty point and shows the locator. A user drag resets the
                        // stored point to empty, so dragging does not cause a blink.
                        if (_lastDashHideLogoLocation != new Point() && _lastDashHideLogoLocation != Location) ShowLocator();
                        _lastDashHideLogoLocation = Location;
                    
                }));
                return;
            }
            Dashboard.WindowState = FormWindowState.Minimized;
            if (_lastDashHideLogoLocation != new Point() && _lastDashHideLogoLocation != Location) ShowLocator();
            _lastDashHideLogoLocation = Location;
        }

        /// <summary>
        /// True only in the Normal window state, so a minimised or maximised dashboard counts as
        /// not visible. The setter goes through ShowDashboard and HideDashboard, and both do
        /// nothing without a ready dashboard.
        /// </summary>
        public bool DashboardVisible
        {
            get
            {
                return (Dashboard != null && Dashboard.WindowState == FormWindowState.Normal);
            }
            set
            {
                if (value) ShowDashboard();
                else HideDashboard();
            }
        }

        public FloatingLogoWin GetLogoWin()
        {
            return Logo;
        }

        /// <summary>
        /// The dashboard owns the taskbar button. Zero is returned until the dashboard is ready.
        /// </summary>
        public IntPtr GetTaskbarWinHandle()
        {
            if (!IsDashboardReady) return IntPtr.Zero;
            return Dashboard.SafeHandle;
        }

        /// <summary>
        /// Sets LogoClosing before anything else, so Dashboard_FormClosing lets the dashboard close
        /// and Logo_FormClosing skips its cancel check. Then, on the logo thread, it closes the
        /// dashboard first and the logo second; each one's state is checked again when the posted
        /// code runs.
        /// </summary>
        public void Close()
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"LOGO.Close: LogoClosing set to TRUE. {MiscUtil.StackTrace}", "~INF~");
            LogoClosing = true;
            if (Logo != null && !Logo.Disposing && !Logo.IsDisposed)
                Logo.UIPost(new SendOrPostCallback(a =>
                {
                    if (Dashboard != null && !Dashboard.Disposing && !Dashboard.IsDisposed)
                    {
                        Dashboard.Close();
                    }
                    if (Logo != null && !Logo.Disposing && !Logo.IsDisposed)
                        Logo.Close();
                }));
        }

        #endregion Public Methods

        #region Events

        /// <summary>
        /// Raised from Logo_FormClosed once the logo window is gone and Logo has been cleared.
        /// </summary>
        public event EventHandler Closed;
        private void OnClosed(EventArgs e)
        {
            Closed?.Invoke(this, e);
        }
        #endregion Events

        #endregion Public Properties

        #region NotificationArea Popup
        /// <summary>
        /// Runs at most once, because the icon is kept in notifyIcon1. A dashboard rebuilt by
        /// DashboardReload therefore does not add a second icon to the notification area.
        /// </summary>
        private void CreateNotifyIcon()
        {
            if (notifyIcon1 != null) return;

            notifyIcon1 = new System.Windows.Forms.NotifyIcon();

            notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
            notifyIcon1.BalloonTipText = "Test Baloon Tip text";
            notifyIcon1.BalloonTipTitle = "Baloon Title";
            notifyIcon1.Text = "ChartPattern Trader";
            notifyIcon1.Visible = true;
            notifyIcon1.MouseClick += notifyIcon1_MouseClick;
            notifyIcon1.DoubleClick += notifyIcon1_DoubleClick;
            notifyIcon1.MouseMove += notifyIcon1_MouseMove;

            // The menu property builds and skins the menu on first use.
            notifyIcon1.ContextMenuStrip = NotifyPopupMenu;
            notifyIcon1.Icon = Properties.Resources.PLCHARTPATTERNMain;

        }

        /// <summary>
        /// Rebuilds the tooltip each time the mouse moves over the icon: the title line, then alert
        /// and error counts. Each extra line is added only if the text stays within 64 characters.
        /// Example: the 21-character title line plus "3 Alerts triggered" (18) gives 39, so that
        /// line is added.
        /// </summary>
        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ChartPattern Trader");
                string moreInfo = null;
                int alertCt = MTSettings.Alerts.TriggeredAlertCount;
                if (alertCt > 0)
                {
                    // The plural "s" is added only for counts above one.
                    moreInfo=$"{alertCt} Alert{(alertCt > 1 ? "s" : "")} triggered";
                    if ((64 >= sb.Length + moreInfo.Length))
                        sb.AppendLine(moreInfo);
                }

                // Only errors stored as Error, Medium and ShowToUser are counted, and the list is
                // fetched again on every mouse move.
                List<MTErrorObj> errors = MTError.GetErrors(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser);
                if (errors.Count > 0 )
                {
                    moreInfo=$"Has {errors.Count} Error{(errors.Count > 1 ? "s" : "")}";
                    if ((64 >= sb.Length + moreInfo.Length))
                        sb.AppendLine(moreInfo);
                }
  
                notifyIcon1.Text = sb.ToString();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }

        }

        /// <summary>
        /// Acts only when the double-click option is on; MouseClick handles the single-click
        /// option, so exactly one of the two gestures does anything. Both restore everything when
        /// all windows are minimised, and show the dashboard otherwise.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            if (MTSettings.RestoreNotificationAreaOnDoubleClick)
            {
                if (MTSettings.CurrentApp.IsMinimizedAll)
                    NotifyMenuAction("RESTORE");
                else
                    NotifyMenuAction("DASHBOARD");
            }
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            // Only a left click acts here, and only when double-click restore is off.
            if (!MTSettings.RestoreNotificationAreaOnDoubleClick & e.Button == MouseButtons.Left )
            {
                if (MTSettings.CurrentApp.IsMinimizedAll)
                    NotifyMenuAction("RESTORE");
                else
                    NotifyMenuAction("DASHBOARD");
                }
        }

        /// <summary>
        /// Created and filled on first access. Its Opening handler clears and refills the items
        /// every time it opens, so the entries and their enabled states match the current state.
        /// SkinIt runs on every access, including the accesses inside the Opening handler.
        /// </summary>
        private MTThemedContextMenu NotifyPopupMenu
        {
            get
            {
                if (_notifyPopupMenu == null)
                {
                    _notifyPopupMenu = new MTThemedContextMenu();
                    // _notifyPopupMenu is already assigned here, so this nested property read
                    // returns the same instance instead of creating another one.
                    PopulateNotifyPopupMenu(NotifyPopupMenu);
                    _notifyPopupMenu.Opening += (sender, e) =>
                    {
                        NotifyPopupMenu.Items.Clear();
                        PopulateNotifyPopupMenu(NotifyPopupMenu);
                    };

                }
                _notifyPopupMenu.SkinIt();

                return _notifyPopupMenu;
            }
        }
        /// <summary>
        /// Each actionable item carries a string tag that NotifyMenu_Click passes to
        /// NotifyMenuAction, the same dispatcher the icon clicks use. Minimize All and Bring to
        /// Front are left out while everything is minimised. Items are collected first and added in
        /// one AddRange call. A null menu is ignored.
        /// </summary>
        private void PopulateNotifyPopupMenu(ContextMenuStrip menu)
        {
            if (menu == null) return;
            try
            {
                System.Collections.Generic.List<System.Windows.Forms.ToolStripItem> insertItems = new List<System.Windows.Forms.ToolStripItem>();

                ToolStripItem tsItem = null;

                tsItem = new ToolStripLabel("ChartPattern Trader");
                tsItem.Font = new Font(tsItem.Font, System.Drawing.FontStyle.Bold);

                insertItems.Add(tsItem);
                insertItems.Add(new ToolStripSeparator());
                if (!MTSettings.CurrentApp.IsMinimizedAll)
                {
                    tsItem = new ToolStripMenuItem("Minimize All");
                    tsItem.Tag = "MINIMIZEALL";
                    tsItem.Click += NotifyMenu_Click;
                    insertItems.Add(tsItem);
                }
                tsItem = new ToolStripMenuItem("Restore all Windows");
                tsItem.Tag = "RESTORE";
                tsItem.Click += NotifyMenu_Click;
                insertItems.Add(tsItem);
                if (!MTSettings.CurrentApp.IsMinimizedAll)
                {
                    tsItem = new ToolStripMenuItem("Bring windows to Front");
                    tsItem.Tag = "BRINGTOFRONT";
                    tsItem.Click += NotifyMenu_Click;
                    insertItems.Add(tsItem);
                }
                tsItem = new ToolStripMenuItem("Show Dashboard");
                tsItem.Tag = "DASHBOARD";
                tsItem.Click += NotifyMenu_Click;
                insertItems.Add(tsItem);
                tsItem = new ToolStripMenuItem("Settings ...");
                tsItem.Tag = "SETTINGS";
                tsItem.Click += NotifyMenu_Click;
                insertItems.Add(tsItem);

                insertItems.Add(new ToolStripSeparator());
                tsItem = new ToolStripMenuItem("Hide Floating Logo");
                tsItem.Tag = "HIDELOGO";
                tsItem.Click += NotifyMenu_Click;
                insertItems.Add(tsItem);

                insertItems.Add(new ToolStripSeparator());

                tsItem = new ToolStripMenuItem("Close All Alert Popups ...")
                {
                    Tag = "ALERTSCLOSEALL",
                };
                tsItem.Click += NotifyMenu_Click;
                ((ToolStripMenuItem)tsItem).Enabled = (MTSettings.Alerts.TriggeredAlertCount > 0 && MTSettings.CurrentApp.NotifyManager.Count > 0);
                insertItems.Add(tsItem);

                tsItem = new ToolStripMenuItem("Clear All Alerts")
                {
                    Tag = "ALERTSCLEARALL",
                };
                tsItem.Click += NotifyMenu_Click;
                ((ToolStripMenuItem)tsItem).Enabled = ( MTSettings.Alerts.TriggeredAlertCount > 0);
                insertItems.Add(tsItem);

                tsItem = new ToolStripMenuItem("Show Alert Editor")
                {
                    Tag = "ALERTEDITOR",
                };
                tsItem.Click += NotifyMenu_Click;
                insertItems.Add(tsItem);

                insertItems.Add(new ToolStripSeparator());
                tsItem = new ToolStripMenuItem("Exit ChartPattern Trader");
                tsItem.Tag = "EXIT";
                tsItem.Click += NotifyMenu_Click;
                insertItems.Add(tsItem);

                menu.Items.AddRange(insertItems.ToArray());
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }
        /// <summary>
        /// Ignores senders that are not tool strip items with a string tag, such as labels and
        /// separators, then passes the tag to NotifyMenuAction.
        /// </summary>
        private void NotifyMenu_Click(object sender, EventArgs e)
        {
            if (!(sender is ToolStripItem && (sender as ToolStripItem).Tag is string))
                return;

            ToolStripItem tsItem = sender as ToolStripItem;
            string action = (string)tsItem.Tag;

            NotifyMenuAction(action);
            return;
        }

        /// <summary>
        /// Runs the action named by a menu tag. Unknown strings do nothing.
        /// </summary>
        private void NotifyMenuAction(string action)
        {
            switch (action)
            {
                case "ALERTEDITOR":
                    MTSettings.ShowAlertEditor(null, null);
                    break;

                case "ALERTSCLOSEALL":
                    // Passes true unless Shift alone is held; Shift together with another modifier
                    // still passes true, because ModifierKeys is compared with Keys.Shift as a
                    // whole.
                    MTSettings.Alerts.TriggeredAlertCloseAllPopups((System.Windows.Forms.Control.ModifierKeys != Keys.Shift));
                    break;
                case "ALERTSCLEARALL":
                    MTSettings.Alerts.TriggeredAlertClearAll();
                    break;

                case "DASHBOARD":
                    if (MTSettings.CurrentApp.IsMinimizedAll)
                    {
                        // When every window is minimised, DashboardStaysMinimized is cleared
                        // before RestoreAllWindows, so the dashboard is restored along with the
                        // rest. It is then shown on the Dashboard tab.
                        MTSettings.CurrentApp.DashboardStaysMinimized = false;
                        MTSettings.CurrentApp.RestoreAllWindows();
                    }
                    ShowDashboard(DashboardTab.Dashboard);
                    break;
                case "HIDELOGO":
                    // The hidden state is saved in the settings and applied at once. The dialog
                    // then tells the user where to turn the logo back on.
                    MTSettings.ShowFloatingLogo = false;
                    this.Visible = MTSettings.ShowFloatingLogo;
                    string hideMsg = "NOTE: if you later wish to again have the floating logo showing, you can select \"Show Floating Logo\" on the Dashboard SETTINGS menu";
                    TaskDialog.TaskDialog.ShowTaskDialogBox((IWin32Window)null, "Hiding Floating Logo - ChartPattern Trader", hideMsg);
                    break;
                case "BRINGTOFRONT":
                    MTSettings.CurrentApp.BringToFront();
                    break;
                case "MINIMIZEALL":
                    MTSettings.CurrentApp.MinimizeAllWindows();
                    break;
                case "RESTORE":
                    MTSettings.CurrentApp.RestoreAllWindows();
                    break;
                case "SETTINGS":
                    MTSettings.ShowSettingsWindow();
                    break;
                case "EXIT":
                    MTSettings.CurrentApp.AppShutdown("FloatingLogo.Exit");
                    break;
            }
        }

        #endregion NotificationArea Popup

        #region Private Methods

        #region Dashboard
        /// <summary>
        /// Posts DashboardInit so it runs after the current Load processing has returned, on the
        /// logo thread.
        /// </summary>
        private void Dashboard_Load(object sender, EventArgs e)
        {
            UIPost(new SendOrPostCallback(a =>
            {
                DashboardInit(sender as MTDashboard);
            }));
        }
        /// <summary>
        /// Stores the dashboard and links it to the logo, then marks it ready. Marking it ready may
        /// apply DashShown from the stored layout. The flag must be set before PositionDashboard,
        /// which returns early while the dashboard is not ready. The method then hooks the move,
        /// size and close events, sets the window options and creates the tray icon.
        /// </summary>
        private void DashboardInit(MTDashboard _dashboard)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo.DashboardInit START", "~INF~");
            Dashboard = _dashboard;
            Logo.Dashboard = Dashboard;
            IsDashboardReady = true;

            PositionDashboard();
            Dashboard.Move += Dashboard_Move;
            Dashboard.SizeChanged += Dashboard_SizeChanged;
            Dashboard.FormClosing += Dashboard_FormClosing;
            Dashboard.FormClosed += Dashboard_FormClosed;
            Dashboard.Visible = true;
            Dashboard.OnTop = true;
            Dashboard.MinimizeBox = true;
            Dashboard.MaximizeBox = false;
            Dashboard.MTShowInTaskbar = _showInTaskbar;
            CreateNotifyIcon();
            if (MTLogging.Level(10)) Trace.WriteLine($"FloatingLogo.DashboardInit END", "~INF~");
        }

        /// <summary>
        /// Clearing the flag before the reference makes the readiness checks turn later calls into
        /// no-ops instead of touching the closed window.
        /// </summary>
        private void Dashboard_FormClosed(object sender, FormClosedEventArgs e)
        {
            IsDashboardReady = false;
            Dashboard = null;
        }

        /// <summary>
        /// Unless a close is allowed, the logo is closing or the app is shutting down, closing the
        /// dashboard only minimises it. The user may first see a note whose wording depends on
        /// whether the floating logo is shown; ticking "do not prompt again" turns the note off for
        /// good.
        /// </summary>
        private void Dashboard_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"Dashboard_FormClosing - called. DashboardVisible={DashboardVisible}, LogoClosing={LogoClosing}, WinAPI.AppIsFocused={Util.WinAPI.AppIsFocused}", "~INF~");

            if (!AllowDashboardClose && !LogoClosing && !MTSettings.CurrentApp.InShutdown)
            {
                if (MTSettings.PromptCloseDashboard)
                {
                    string content = null;
                    if (MTSettings.ShowFloatingLogo)
                        content = MTTranslate.Main.GetMiscString("DASH_CLOSEWFLOGO", "Note that closing the dashboard minimizes it.  It does not close {0}.  \r\n\r\nTo close {0}, select FILE / EXIT on the Dashboard window, click on the X on the floating PRIRONOR Logo,  or right click on the {0} icon on the Taskbar Notification Area", true);
                    else
                        content = MTTranslate.Main.GetMiscString("DASH_CLOSENOFLOGO", "Note that closing the dashboard minimizes it.  It does not close {0}.  \r\n\r\nTo close {0}, select FILE / EXIT on the Dashboard window or right click on the {0} icon on the Taskbar Notification Area", true);
                    content = String.Format(content, "ChartPattern Trader");
                    TaskDialog.TaskDialog.VerificationChecked = false;
                    TaskDialog.TaskDialog.MessageBox(String.Format(MTTranslate.Main.GetMiscString("DASH_CLOSECAP", "Closing Dashboard - {0}", true), "ChartPattern Trader"), content, null, null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again", true), eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning);
                    if (TaskDialog.TaskDialog.VerificationChecked)
                        MTSettings.PromptCloseDashboard = false;

                }
                // Cancelling keeps the window alive; HideDashboard then minimises it and records
                // where the logo is.
                e.Cancel = true;
                HideDashboard();
            }
            // AllowDashboardClose is used up by a single close attempt, whether or not that
            // attempt was cancelled.
            if (AllowDashboardClose) AllowDashboardClose = false;
        }

        /// <summary>
        /// Ignored while code places the dashboard or the logo is closing. A plain resize docks the
        /// logo again. Minimising runs the same locator check and location record as HideDashboard,
        /// so the title-bar minimise button behaves like hiding.
        /// </summary>
        private void Dashboard_SizeChanged(object sender, EventArgs e)
        {
            if (InPositionDashboard || LogoClosing) return;
            if (!Dashboard.IsWindowsStateChanging && !Dashboard.IsMinimized)
            {
                PositionLogo(true);
            }
            else if (Dashboard.IsMinimizing)
            {
                if (_lastDashHideLogoLocation != new Point() && _lastDashHideLogoLocation != Location) ShowLocator();
                _lastDashHideLogoLocation = Location;
            }
        }


        /// <summary>
        /// Keeps the logo docked while the user drags the dashboard. Moves during minimise or
        /// restore, and any move while minimised, are ignored.
        /// </summary>
        private void Dashboard_Move(object sender, EventArgs e)
        {
            if (InPositionDashboard || LogoClosing) return;
            if (!Dashboard.IsWindowsStateChanging && !Dashboard.IsMinimized )
                PositionLogo(true);
        }
        /// <summary>
        /// Places the dashboard beside the logo on the logo's screen. The current side is tried
        /// first, then BelowRight, AboveRight, BelowLeft and AboveLeft, and the first that fits
        /// inside the working area wins. If none fits, the side whose rectangle overlaps the
        /// working area most is used. Finally the result is pushed back inside vertically.
        /// </summary>
        private void PositionDashboard()
        {
            if (!IsDashboardReady || LogoClosing ) return;
            InPositionDashboard = true;
            try
            {
                // A hidden logo leaves the dashboard where it is. The finally block still clears
                // InPositionDashboard.
                if (!Visible) return;

                #region Position Dashboard
                Rectangle displayR = DisplayRectangle;
                Screen d_screen = Screen.FromRectangle(displayR);
                Rectangle workingArea = d_screen.WorkingArea;
                Rectangle dashboardDisplayR = Util.Win.WinShadowGetOffsetRect(new Rectangle(Dashboard.Location, Dashboard.Size), false);
                ToolStripDropDownDirection bestDirection = LogoToDashDirection;
                long bestDirectionScore = 0;
                // Example: working area 1920x1040 at the origin, logo 50x50 at (1820,495),
                // dashboard 600x400, side BelowRight. The dashboard goes to (1820-600,
                // 495-(400-50)) = (1220,145); that fits, and nothing else is tried.
                dashboardDisplayR.Location = GetDashboardLocation(LogoToDashDirection, dashboardDisplayR);
                if (!workingArea.Contains(dashboardDisplayR))
                {
                    LogoToDashDirection = ToolStripDropDownDirection.BelowRight;
                    dashboardDisplayR.Location = GetDashboardLocation(LogoToDashDirection, dashboardDisplayR);
                    if (!workingArea.Contains(dashboardDisplayR))
                    {
                        // Overlap areas are compared with a strict less-than, so on a tie the side
                        // tried earlier is kept. If no candidate overlaps at all, bestDirection
                        // stays as the side the method started with.
                        long score = Rectangle.Intersect( workingArea, dashboardDisplayR).Area();
                        if (bestDirectionScore < score)
                        {
                            bestDirectionScore = score;
                            bestDirection = LogoToDashDirection;
                        }
                        LogoToDashDirection = ToolStripDropDownDirection.AboveRight;
                        dashboardDisplayR.Location = GetDashboardLocation(LogoToDashDirection, dashboardDisplayR);
                        if (!workingArea.Contains(dashboardDisplayR))
                        {
                            score = Rectangle.Intersect(workingArea, dashboardDisplayR).Area();
                            if (bestDirectionScore < score)
                            {
                                bestDirectionScore = score;
                                bestDirection = LogoToDashDirection;                            
                            }
                            LogoToDashDirection = ToolStripDropDownDirection.BelowLeft;
                            dashboardDisplayR.Location = GetDashboardLocation(LogoToDashDirection, dashboardDisplayR);
                            if (!workingArea.Contains(dashboardDisplayR))
                            {
                                score = Rectangle.Intersect(workingArea, dashboardDisplayR).Area();
                                if (bestDirectionScore < score)
                                {
                                    bestDirectionScore = score;
                                    bestDirection = LogoToDashDirection;                            
                                }
                                LogoToDashDirection = ToolStripDropDownDirection.AboveLeft;
                                dashboardDisplayR.Location = GetDashboardLocation(LogoToDashDirection, dashboardDisplayR);
                                if (!workingArea.Contains(dashboardDisplayR))
                                {
                                    score = Rectangle.Intersect(workingArea, dashboardDisplayR).Area();
                                    if (bestDirectionScore < score)
                                    {
                                        bestDirectionScore = score;
                                        bestDirection = LogoToDashDirection;                            
                                    }
                                    dashboardDisplayR.Location = GetDashboardLocation(bestDirection, dashboardDisplayR);
                                    LogoToDashDirection = bestDirection;
                                }
                            }
                        }
                    }
                }
                // Only the vertical position is corrected: the top is clamped to the working area
                // first, otherwise the bottom. The horizontal position from the chosen side is
                // kept as it is.
                if (dashboardDisplayR.Top < workingArea.Top)
                    dashboardDisplayR.Y = workingArea.Y;
                else if (dashboardDisplayR.Bottom > workingArea.Bottom)
                    dashboardDisplayR.Y = workingArea.Bottom - dashboardDisplayR.Height;

                Dashboard.Location = Util.Win.WinShadowGetNoOffsetRect(dashboardDisplayR, false).Location;
                #endregion
            }
            finally
            {
                InPositionDashboard = false;
            }
        }

        /// <summary>
        /// Docks the logo beside the dashboard, trying sides in the same order and with the same
        /// largest-overlap fallback as PositionDashboard. Unlike PositionDashboard, it uses the
        /// dashboard's screen and does no vertical clamping. It does nothing while the logo is
        /// hidden.
        /// </summary>
        public void PositionLogo(bool FromResize = false)
        {
            if (!Visible) return;

            // Raises the logo at most once every two seconds. Calls from a resize skip the raise
            // when MTRibbonForm.IsATheme is true, but still reset the timer.
            if (_lastPositionLogoBrintToFront < DateTime.UtcNow.AddSeconds(-2))
            {
                if (!FromResize || !MTRibbonForm.IsATheme)
                    BringToFront(false);
                _lastPositionLogoBrintToFront = DateTime.UtcNow;
            }
            // When the dashboard is not shown or is minimised, the logo keeps its position; only
            // the raise above may have happened.
            if (!Dashboard.IsShown || Dashboard.IsMinimized) return;

            #region Position Logo
            Screen d_screen = Screen.FromControl(Dashboard);
            Rectangle workingArea = d_screen.WorkingArea;

            Rectangle dashboardDisplayR = Util.Win.WinShadowGetOffsetRect(new Rectangle(Dashboard.Location, Dashboard.Size), false);

            Rectangle displayR = DisplayRectangle;
            ToolStripDropDownDirection bestDirection = LogoToDashDirection;
            long bestDirectionScore = 0;
            displayR.Location = GetLogoLocation(LogoToDashDirection, dashboardDisplayR);
            if (!workingArea.Contains(displayR))
            {
                LogoToDashDirection = ToolStripDropDownDirection.BelowRight;
                displayR.Location = GetLogoLocation(LogoToDashDirection, dashboardDisplayR);
                if (!workingArea.Contains(displayR))
                {
                    long score = Rectangle.Intersect(workingArea, displayR).Area();
                    if (bestDirectionScore < score)
                    {
                        bestDirectionScore = score;
                        bestDirection = LogoToDashDirection;
                    }
                    LogoToDashDirection = ToolStripDropDownDirection.AboveRight;
                    displayR.Location = GetLogoLocation(LogoToDashDirection, dashboardDisplayR);
                    if (!workingArea.Contains(displayR))
                    {
                        score = Rectangle.Intersect(workingArea, displayR).Area();
                        if (bestDirectionScore < score)
                        {
                            bestDirectionScore = score;
                            bestDirection = LogoToDashDirection;
                        }
                        LogoToDashDirection = ToolStripDropDownDirection.BelowLeft;
                        displayR.Location = GetLogoLocation(LogoToDashDirection, dashboardDisplayR);
                        if (!workingArea.Contains(displayR))
                        {
                            score = Rectangle.Intersect(workingArea, displayR).Area();
                            if (bestDirectionScore < score)
                            {
                                bestDirectionScore = score;
                                bestDirection = LogoToDashDirection;
                            }
                            LogoToDashDirection = ToolStripDropDownDirection.AboveLeft;
                            displayR.Location = GetLogoLocation(LogoToDashDirection, dashboardDisplayR);
                            if (!workingArea.Contains(displayR))
                            {
                                score = Rectangle.Intersect(workingArea, displayR).Area();
                                if (bestDirectionScore < score)
                                {
                                    bestDirectionScore = score;
                                    bestDirection = LogoToDashDirection;
                                }
                                displayR.Location = GetLogoLocation(bestDirection, dashboardDisplayR);
                                LogoToDashDirection = bestDirection;
                            }
                        }
                    }
                }
            }
            Logo.Location = displayR.Location;
            #endregion
        }

        /// <summary>
        /// Only the size of DashRect is used; its position is rebuilt from the logo rectangle.
        /// Right sides put the dashboard to the left of the logo, Left sides put it to the right.
        /// Below sides align the two bottom edges, Above sides align the two top edges. Example:
        /// logo (1820,495,50,50) with a 600x400 dashboard and BelowRight gives (1220,145).
        /// </summary>
        private Point GetDashboardLocation(ToolStripDropDownDirection LogoRelativeLocation, Rectangle DashRect)
        {
            Rectangle logoRect = DisplayRectangle;
            DashRect.Location = logoRect.Location;
            switch (LogoRelativeLocation)
            {
                case ToolStripDropDownDirection.AboveLeft:
                    DashRect.X += logoRect.Width;
                    break;
                case ToolStripDropDownDirection.AboveRight:
                    DashRect.X -= DashRect.Width;
                    break;
                case ToolStripDropDownDirection.BelowLeft:
                    DashRect.X += logoRect.Width;
                    DashRect.Y -= DashRect.Height - logoRect.Height;
                    break;
                case ToolStripDropDownDirection.BelowRight:
                default:
                    DashRect.X -= DashRect.Width;
                    // Moving up by the height difference aligns the bottoms: 495 - (400 - 50) =
                    // 145.
                    DashRect.Y -= DashRect.Height - logoRect.Height;
                    break;
            }
            return DashRect.Location;
        }
        /// <summary>
        /// Inverse of GetDashboardLocation: it starts from the dashboard's corner and uses only the
        /// logo's size from DisplayRectangle. Example: dashboard (1220,145,600,400) with a 50x50
        /// logo and BelowRight gives (1220+600, 145+400-50) = (1820,495), the same position as the
        /// example above.
        /// </summary>
        private Point GetLogoLocation(ToolStripDropDownDirection LogoRelativeLocation, Rectangle DashRect)
        {
            Rectangle logoRect = DisplayRectangle;
            logoRect.Location = DashRect.Location;
            switch (LogoRelativeLocation)
            {
                case ToolStripDropDownDirection.AboveLeft:
                    logoRect.X -= logoRect.Width;
                    break;
                case ToolStripDropDownDirection.AboveRight:
                    logoRect.X += DashRect.Width;
                    break;
                case ToolStripDropDownDirection.BelowLeft:
                    logoRect.X -= logoRect.Width;
                    logoRect.Y += DashRect.Height - logoRect.Height;
                    break;
                case ToolStripDropDownDirection.BelowRight:
                default:
                    logoRect.X += DashRect.Width;
                    logoRect.Y += DashRect.Height - logoRect.Height;
                    break;
            }
            return logoRect.Location;
        }
        #endregion Dashboard

        #region Layout Params manipulation 

        /// <summary>
        /// After a 500 ms delay, closes windows through CloseWindowsNotInLayout with an empty list
        /// and commits a pending language change when asked. Then, on the logo thread, it restores
        /// the logo position, rebuilds the dashboard through the app's Logo object and loads the
        /// layout file.
        /// </summary>
        public void FullLayoutReload(string layoutFile, bool updatePendingLanguage)
        {
            MTDelayedAction.DelayedAction(500, () =>
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"FullLayoutReload - STARTING Layout from: {layoutFile}\r\n");
                MTSettings.CurrentApp.CloseWindowsNotInLayout(new List<MTLayoutBase>(), true);
                if (updatePendingLanguage)
                {
                    MTSettings.AppLanguageCommit();
                }
                UIPost(new SendOrPostCallback(a =>
                {
                    if (_location != new Point()) Logo.Location = _location;

                    MTDashboard d = null;
                    try
                    {
                        MTSettings.CurrentApp.Logo.DashboardReload();

                        if (MTLogging.Level(10)) Trace.WriteLine($"FullLayoutReload - LAYOUT RELOAD - LOADING Layout from: {layoutFile}\r\n");
                        MTSettings.CurrentApp.LoadLayout(layoutFile);
                    }
                    catch (Exception ex)
                    {
                        if (d != null)
                        {
                            try
                            {
                                Monitor.Exit(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock);
                            }
                            catch (Exception) { }
                        }

                        // ExceptionDispatchInfo rethrows the original exception with its original
                        // stack trace.
                        ExceptionDispatchInfo capturedError = ExceptionDispatchInfo.Capture(ex);
                        capturedError.Throw();
                    }
                    Logo.Opacity = 100;

                }));

            }, "MTSettings.AppLanguage_set");

        }

        /// <summary>
        /// Enters WinStartupLock and creates the dashboard from the stored layout. Show fires Load,
        /// which leads through Dashboard_Load to DashboardInit. Visible is set to false before and
        /// after Show, so the window is created without appearing until DashboardInit makes it
        /// visible. In this method the lock is exited only when a failure happens after the
        /// dashboard object exists.
        /// </summary>
        public void DashboardReload()
        {
            MTDashboard d = null;
            try
            {
                {
                    Monitor.Enter(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock);
                    d = new MTDashboard(this, _layoutParams as MTLayoutLogo);
                    d.Visible = false;
                    d.Load += Dashboard_Load;
                    d.Show();
                    d.Visible = false;
                }

            }
            catch (Exception ex)
            {
                if (d != null)
                {
                    try
                    {
                        Monitor.Exit(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock);
                    }
                    catch (Exception) { }
                }

                ExceptionDispatchInfo capturedError = ExceptionDispatchInfo.Capture(ex);
                capturedError.Throw();
            }
        }

        #endregion Layout Params manipulation 

        #region Form Events

        /// <summary>
        /// Runs on the logo thread when the logo form loads. The sync context and task scheduler
        /// are captured before IsLogoReady is set, so UIPost works as soon as readiness can be
        /// seen. FromCurrentSynchronizationContext must be called on the UI thread, which Load
        /// guarantees.
        /// </summary>
        private void Logo_Load(object sender, EventArgs e)
        {
            _syncContext = Logo.SyncContext;
            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            IsLogoReady = true;
            // Hands the position requested before load to the logo window.
            Logo.BaseLocation = _location;
            Logo.Text = "ChartPattern Trader";
            // The saved ShowFloatingLogo setting overrides the default of a visible logo.
            if (!MTSettings.ShowFloatingLogo)
                Visible = false;

            #region Reload Layout
            // Dashboard creation is posted so that it runs after Load has returned. It uses the
            // same steps as DashboardReload.
            UIPost(new SendOrPostCallback(a =>
            {
                if (_location != new Point()) Logo.Location = _location;

                MTDashboard d = null;
                try
                {
                    Monitor.Enter(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock);
                    d = new MTDashboard(this, _layoutParams as MTLayoutLogo);
                    d.Visible = false;
                    d.Load += Dashboard_Load;
                    d.Show();
                    d.Visible = false;
                }
                catch (Exception ex)
                {
                    if (d != null)
                    {
                        try
                        {
                            Monitor.Exit(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock);
                        }
                        catch (Exception) { }
                    }

                    ExceptionDispatchInfo capturedError = ExceptionDispatchInfo.Capture(ex);
                    capturedError.Throw();
                }
                Logo.Opacity = 100;

            }));
            #endregion

            // Applies any TopMost value set before the logo was ready.
            Logo.TopMost = _topMost;
        }


        /// <summary>
        /// A user drag clears the recorded hide location, so the next hide does not blink the
        /// locator. A visible dashboard follows the logo to its new place.
        /// </summary>
        private void Logo_MoveByUser(object sender, EventArgs e)
        {
            _lastDashHideLogoLocation = new Point();
            if (DashboardVisible)
                PositionDashboard();
        }
        /// <summary>
        /// At the start of a drag, a visible dashboard is raised.
        /// </summary>
        private void Logo_MoveByUserStart(object sender, EventArgs e)
        {
            _lastDashHideLogoLocation = new Point();
            if (DashboardVisible)
                Dashboard.BringToFront(false);
        }

        private void Logo_MouseClick(object sender, MouseEventArgs e)
        {

            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine($" * * * * LOGO MouseClick. WinAPI.AppIsFocused={Util.WinAPI.AppIsFocused}", "~INF~");
                
                // A left click restores everything when all windows are minimised. Otherwise it
                // toggles the dashboard. Both paths end by activating whichever window is now
                // showing. Clicks before the dashboard is ready are ignored.
                if (e.Button == MouseButtons.Left)
                {
                    if (!IsDashboardReady) return;
                    if (MTSettings.CurrentApp.IsMinimizedAll)
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($" * * * * LOGO MouseClick. IN MinimizedAll.  Restoring All", "~INF~");
                        MTSettings.CurrentApp.DashboardStaysMinimized = false;
                        MTSettings.CurrentApp.RestoreAllWindows();
                        // After 10 ms, the delayed action sleeps once more for 10 ms if windows
                        // are still minimised; it does not loop. It then posts the activation to
                        // the logo thread.
                        MTDelayedAction.DelayedAction(10, () =>
                        {
                            if (MTSettings.CurrentApp.IsMinimizedAll)  Thread.Sleep(10);
                            UIPost(new SendOrPostCallback(a =>
                            {
                                LogoMouseClickActivate();

                            }));

                        }, "Logo_MouseClick - Wait for Activated to finish");
                    }
                    else
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($" * * * * LOGO MouseClick. Changing DashboardVisible from {DashboardVisible} to {!DashboardVisible}", "~INF~");

                        // While the app is handling activation, the toggle is deferred the same
                        // way: 10 ms, plus one more 10 ms sleep if activation is still going on.
                        if (MTSettings.CurrentApp.InActivated)
                        {
                            MTDelayedAction.DelayedAction(10, () =>
                            {
                                if (MTSettings.CurrentApp.InActivated) Thread.Sleep(10);
                                UIPost(new SendOrPostCallback(a =>
                                {
                                    // IgnoreAppActivationEvents is set only around the toggle and
                                    // activation, and cleared right after them.
                                    Logo.IgnoreAppActivationEvents = true;
                                    DashboardVisible = !DashboardVisible;
                                    LogoMouseClickActivate();
                                    Logo.IgnoreAppActivationEvents = false;

                                }));
                            }, "Logo_MouseClick - Wait for Activated to finish");
                        }
                        else
                        {
                            Logo.IgnoreAppActivationEvents = true;
                            DashboardVisible = !DashboardVisible;
                            LogoMouseClickActivate();
                            Logo.IgnoreAppActivationEvents = false;
                        }
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    if (MTLogging.Level(1) && MTSettings.IsDeveloper) Trace.WriteLine($" * * * * LOGO RIGHT MouseClick. MTSettings.CurrentApp.InActivated={MTSettings.CurrentApp.InActivated}", "~INF~");
                    MTDelayedAction.DelayedAction(10, () =>
                    {
                        if (MTSettings.CurrentApp.InActivated) Thread.Sleep(10);
                        UIPost(new SendOrPostCallback(a =>
                        {
                            // The logo is made the foreground window first, so the context menu
                            // can close when focus is lost; without user32 (Mono) the menu shows all the same.
                            try { WinAPI.SetForegroundWindow(Logo.Handle); }
                            catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException) { }
                            Point screenPoint = Logo.PointToScreen(e.Location);
                            // screenPoint is passed by ref and may be moved so the menu fits on
                            // screen. The chosen direction is used, with BelowRight as the
                            // default.
                            ToolStripDropDownDirection direction = Shared.MTUtil.CalculateDropDownDirection(ref screenPoint, NotifyPopupMenu.DisplayRectangle, ToolStripDropDownDirection.BelowRight);
                            NotifyPopupMenu.Show(Logo, Logo.PointToClient(screenPoint), direction);
                        }));
                    }, "Logo_MouseClick - RIGHT CLICK - Wait for Activated to finish");

                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }
        }


        /// <summary>
        /// Activates whichever window the click left visible: the dashboard when it is in the
        /// Normal state, otherwise the logo.
        /// </summary>
        private void LogoMouseClickActivate()
        {
            if (DashboardVisible)
            {
                if (MTLogging.Level(1) && MTSettings.IsDeveloper) Trace.WriteLine($" * * * * LOGO MouseClick. BRING DASHBOARD TO FRONT START", "~INF~");
                Dashboard.BringToFront(false);  // Brng to front on Async causes BAD problem with TaskBarNotfier always to bring it in front.
                Dashboard.Activate();
                if (MTLogging.Level(1) && MTSettings.IsDeveloper) Trace.WriteLine($" * * * * LOGO MouseClick. BRING DASHBOARD TO FRONT END", "~INF~");
            }
            else
            {
                if (MTLogging.Level(1) && MTSettings.IsDeveloper) Trace.WriteLine($" * * * * LOGO MouseClick. BRING LOGO TO FRONT START", "~INF~");
                Logo.BringToFront(true);
                Logo.Activate();
                if (MTLogging.Level(1) && MTSettings.IsDeveloper) Trace.WriteLine($" * * * * LOGO MouseClick. BRING LOGO TO FRONT END", "~INF~");
            }
        }
        private void Logo_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // A close that did not come through Close() is cancelled unless the app is
                // shutting down or reloading its layout. An accepted close sets LogoClosing and
                // posts the dashboard's close to the dashboard's thread, checking its state again
                // when that code runs.
                if (!LogoClosing)
                {
                    if (!MTSettings.CurrentApp.InShutdown && !MTSettings.CurrentApp.InLayoutReload)
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($"LOGO.Logo_FormClosing: LogoClosing==FALSE and NOT in Shutdown or Reload.  ABORTING CLOSE. Stack: {MiscUtil.StackTrace}", "~INF~");
                        e.Cancel = true;
                        return;

                    }
                    if (MTLogging.Level(10)) Trace.WriteLine($"LOGO.Logo_FormClosing: LogoClosing set to TRUE. {MiscUtil.StackTrace}", "~INF~");
                    LogoClosing = true;

                    if (Dashboard != null && !Dashboard.IsClosed && !Dashboard.IsDisposed)
                    {
                        Dashboard.UIPost(new SendOrPostCallback(a =>
                        {
                            if (Dashboard != null && !Dashboard.IsClosed && !Dashboard.IsDisposed)
                                Dashboard?.Close();
                        }), null, MTErrorObj.Actions.Log);
                    }

                }

                // Asks about data consolidation only during a shutdown that is neither silent nor
                // fast, when consolidation is not already scheduled and the snooze date has
                // passed. The snooze date is reset before the size check.
                if (!MTSettings.CurrentApp.ShutdownSilent && !MTSettings.CurrentApp.ShutdownFast && MTSettings.CurrentApp.InShutdown &&
                    !MTSettings.SDATA_ConsolidateOnStartup && DateTime.UtcNow > MTSettings.SDATA_ConsolidatePromptNoShowDate)
                {
                    MTSettings.SDATA_ConsolidatePromptNoShowDate = DateTime.MinValue;
                    StoredData.SData.CapacityStats stats = MTSettings.CurrentApp.SDATA.GetCapacityStats(true);
                    if (stats.IsConsolidateNeeded && !MTSettings.SDATA_ConsolidateOnStartup)
                    {
                        DialogResult response = DialogResult.No;
                        string frmtResponse = $"The ChartPattern Trader data file has grown to {String.Format(new PRIRONOR.Util.ScaleFormatter(), "{0:K#,##0.0#}", stats.CurrentFileSize).Replace("B", "GB").Replace("M", "MB")}. However, quite a bit of it is now empty space. Consolidating it will reduce the size to {String.Format(new PRIRONOR.Util.ScaleFormatter(), "{0:K#,##0.0#}", stats.ConsolidateFileSize).Replace("B", "GB").Replace("M", "MB")}. Would you like to do that next time ChartPattern Trader starts? (The process may take up to 2 minutes)";
                        TaskDialog.TaskDialog.VerificationChecked = false;
                        TaskDialogParams tgParams = new TaskDialogParams()
                        {
                            Title = "Consolidate Data - ChartPattern Trader",
                            MainInstruction = frmtResponse,
                            VerificationText = "Do not show again for 30 days",
                            Buttons = eTaskDialogButtons.YesNo,
                            DefaultIndex = 0,
                            MainIcon = eSysIcons.Information,
                            FooterIcon = eSysIcons.Information,
                            PromptTimeoutSeconds = 10,
                            PromptTimeoutAction = DialogResult.No
                        };
                        // The dialog answers No by itself after 10 seconds. Yes schedules
                        // consolidation for the next start. No with the box ticked sets the snooze
                        // date 30 days ahead.
                        response = TaskDialog.TaskDialog.ShowTaskDialogBox(tgParams);
                        if (response == DialogResult.Yes)
                        {
                            MTSettings.SDATA_ConsolidateOnStartup = true;
                        }
                        else if (TaskDialog.TaskDialog.VerificationChecked)
                            MTSettings.SDATA_ConsolidatePromptNoShowDate = MTSettings.UtcNowSynced.AddDays(30);
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }

        }
        /// <summary>
        /// Hides the tray icon so it does not stay in the notification area. Readiness is cleared
        /// and the last position kept in _location before Logo is set to null. From then on
        /// IsClosed is true and UIPost and UISend return false.
        /// </summary>
        private void Logo_FormClosed(object sender, FormClosedEventArgs e)
        {
            notifyIcon1.Visible = false;
            IsLogoReady = false;
            _location = Logo.Location;
            Logo = null;

            OnClosed(EventArgs.Empty);
            MTSettings.CurrentApp.Logo = null;
        }

        /// <summary>
        /// The close button clears the recorded hide location. Outside a layout reload it asks for
        /// confirmation, and only Yes shuts the app down. During a reload it shuts down without
        /// asking.
        /// </summary>
        private void Logo_CloseClick(object sender, EventArgs e)
        {
            _lastDashHideLogoLocation = new Point();
            try
            {
                if (MTLogging.Level(1)) Trace.WriteLine("FloatingLogo - Closing Event", "~INF~");

                DialogResult response = DialogResult.Yes;
                if (!MTSettings.CurrentApp.InLayoutReload)
                {
                    string frmtResponse = "You are about to close ChartPattern Trader. Are you sure you want to continue?";

                    response = TaskDialog.TaskDialog.ShowTaskDialogBox((IWin32Window)null, "Confirm Close - ChartPattern Trader", frmtResponse, @"NOTE: If you just wish to get rid of the floating logo, Uncheck the ""Show Floating Logo"" item in the Dashboard SETTINGS menu", null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Information, eSysIcons.Information);
                }
                if (response != DialogResult.Yes)
                {
                    return;
                }
                MTSettings.CurrentApp.AppShutdown("FloatingLogo.CloseClick");
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex);
            }

        }

        #endregion Form Events

        #region UI Thread
        /// <summary>
        /// On the shared UI thread it does nothing. On the dedicated thread it disposes Paintbox's
        /// static resources and ends that thread's message loop.
        /// </summary>
        protected void OnLogoThreadExit()
        {
            if (UIThreadSyncContext.OnShared) return;
            Paintbox.StaticDispose();
            Application.ExitThread();
        }

        private void Logo_ThreadExit(object sender, EventArgs e) => OnLogoThreadExit();
        #endregion UI Thread

        #endregion Private Methods

        #region IUIThreading Implementation

        /// <summary>
        /// Hidden from the designer and from designer serialization. It holds the context captured
        /// in Logo_Load, or null before that.
        /// </summary>
        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SynchronizationContext SyncContext
        {
            get { return _syncContext; }
        }

        [BrowsableAttribute(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TaskScheduler UITaskScheduler
        {
            get { return _uiTaskScheduler; }
        }
        /// <summary>
        /// Returns the logo's context, or null once the logo is closed; DelayedFlashIcon gets its
        /// context from here.
        /// </summary>
        public SynchronizationContext GetSyncContext()
        {
            if (!IsClosed)
                return SyncContext;
            return null;
        }
        /// <summary>
        /// Posts work to the logo thread without waiting for it. It returns false when the logo is
        /// not ready or is closed, without logging anything. Posting failures are logged at Low
        /// severity; an action of None becomes Log plus ShowToUser. Only InvalidOperationException
        /// adds to PostErrorCount.
        /// </summary>
        public bool UIPost(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (!IsLogoReady || IsClosed) return false;
            try
            {
                // The delegate is cast to SendOrPostCallback before posting.
                SyncContext.Post((SendOrPostCallback)code, state);

            }
            catch (InvalidOperationException e)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    errorAction, null, MiscUtil.StackTrace, e, code.ToString());

                MTError.AddError(err);
                return false;
            }
            catch (InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction,
                    null, MiscUtil.StackTrace, e, code.ToString());
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rules as the Delegate overload, without the cast.
        /// </summary>
        public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (!IsLogoReady || IsClosed) return false;
            try
            {
                SyncContext.Post(code, state);

            }
            catch (InvalidOperationException e)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    errorAction, null, MiscUtil.StackTrace, e, code.ToString());

                MTError.AddError(err);
                return false;
            }
            catch (InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction,
                    null, MiscUtil.StackTrace, e, code.ToString());
                MTError.AddError(err);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs code on the logo thread and waits until it has finished, with the same readiness
        /// checks, logging and counting rules as UIPost.
        /// </summary>
        public bool UISend(Delegate code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (!IsLogoReady || IsClosed) return false;
            try
            {
                SyncContext.Send((SendOrPostCallback)code, state);

            }
            catch (InvalidOperationException e)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    errorAction, null, MiscUtil.StackTrace, e, code.ToString());

                MTError.AddError(err);
                return false;
            }
            catch (InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction,
                    null, MiscUtil.StackTrace, e, code.ToString());
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rules as the Delegate overload of UISend, without the cast.
        /// </summary>
        public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None)
        {
            if (!IsLogoReady || IsClosed) return false;
            try
            {
                SyncContext.Send(code, state);

            }
            catch (InvalidOperationException e)
            {
                Interlocked.Increment(ref _postErrorCount);
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low,
                    errorAction, null, MiscUtil.StackTrace, e, code.ToString());

                MTError.AddError(err);
                return false;
            }
            catch (InvalidAsynchronousStateException e)
            {
                if (errorAction == MTErrorObj.Actions.None)
                {
                    errorAction = (MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser);
                }
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, errorAction,
                    null, MiscUtil.StackTrace, e, code.ToString());
                MTError.AddError(err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both properties treat a missing logo as closed and disposed, so they are true before the
        /// logo exists and after it has gone.
        /// </summary>
        public bool IsClosed { get { return Logo == null || Logo.IsClosed; } }
        public bool IsDisposed { get { return Logo == null || Logo.IsDisposed; } }
        public long PostErrorCount { get { return _postErrorCount; } }

        #endregion IUIThreading Implementation

        #region IContentWin Implementation

        /// <summary>
        /// The logo always reports symbol "**NA**" and instance 0; both setters ignore the value
        /// they are given.
        /// </summary>
        private MTSymbol _symbol = new MTSymbol("**NA**");
        public MTSymbol Symbol { get { return _symbol; } set { } }
        public int InstanceID { get { return 0; } set { } }

        #endregion IContentWin Implementation

    }
}
