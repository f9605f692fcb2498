using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using C1.Win.C1Command;

using PRIRONOR.Config;
using PRIRONOR.HTTPServer;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.RegWin;
using PRIRONOR.Streamer;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util.ServerShared;
using PRIRONOR.Util;
using static PRIRONOR.Util.WinAPI;
using PRIRONOR.Charting;

namespace PRIRONOR
{
    public partial class App : IActionQueue, RegWin.IMainApp
    {
        
       
        void OnLayoutLoadCompleted()
        {
            if (MTLogging.Level(10)) Trace.WriteLine("App.OnLayoutLoadCompleted STARTED", "~INF~");

            // The counter is cleared before the event is raised so that each window that starts
            // parsing in response to the event can count itself in and then count back down when
            // it finishes.
            LayoutLoadCompletedCounter = 0;
            if (LayoutLoadCompleted != null) LayoutLoadCompleted(this, EventArgs.Empty);

            if (MTLogging.Level(10)) Trace.WriteLine("App.OnLayoutLoadCompleted Events Called", "~INF~");

            // The wait is 3 seconds per registered window, capped at 40; for example 5 windows
            // give 15 seconds and 20 windows give 40. If windows never report back, the loop ends
            // at the deadline with the counter still above zero.
            int waitSeconds = Math.Min(40, (RWinManager.Count() * 3));
            // The deadline uses UtcNow so that a local clock or daylight-saving change during the
            // wait does not stretch or shorten it.
            DateTime endTime = DateTime.UtcNow.AddSeconds(waitSeconds);
            // This polls every 100 ms on the calling thread and blocks it until every window has
            // counted down or the deadline passes. A window that finishes parsing early can leave
            // the count at zero, so the loop may end at once.
            while (LayoutLoadCompletedCounter > 0 && DateTime.UtcNow < endTime)
            {
                System.Threading.Thread.Sleep(100);
                if (MTSettings.IsDevEnvironment) Trace.WriteLine($"App.OnLayoutLoadCompleted WAITING for Windows. Count={LayoutLoadCompletedCounter} {(endTime - DateTime.UtcNow).TotalSeconds.ToString("#0.0#")} more sec", "~INF~");
            }

            if (MTLogging.Level(10)) Trace.WriteLine("App.OnLayoutLoadCompleted Events FINISHED", "~INF~");
        }
        

        public void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Trace.WriteLine($"*** SYSTEM EVENTS: PowerModeChanged: MODE: {e.Mode} UTC Date/Time={DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss")} LOCAL Date/Time={DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}");
        }

        public void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            Trace.WriteLine("*** SYSTEM EVENTS: TIME CHANGED! UTC Date/Time=" + DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss") + " LOCAL Date/Time=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

            // Sync the Time
            MTSettings.CheckSyncTime(true, false);
        }

        public void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"*** SYSTEM EVENTS: SessionEnding: REASON: {e.Reason} UTC Date/Time={DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss")} LOCAL Date/Time={DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}");

            if (MTLogging.Level(10)) Trace.WriteLine("*** SYSTEM EVENTS: SessionEnding: REASON: STARTING SHUTDOWN UTC Date/Time=" + DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss") + " LOCAL Date/Time=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));

            // Windows may end the process soon after this event, so shutdown starts here rather
            // than waiting for SessionEnded. Either event can arrive first, so both call
            // AppShutdown.
            AppShutdown(
                $"SYSTEM EVENTS: SessionEnding: REASON: {e.Reason}",
                true,
                true);
        }

        public void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"*** SYSTEM EVENTS: SessionEnded: REASON: {e.Reason} UTC Date/Time={DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss")} LOCAL Date/Time={DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")}");

            if (MTLogging.Level(10)) Trace.WriteLine("*** SYSTEM EVENTS: SessionEnded: REASON: STARTING SHUTDOWN");

            // SessionEnded also requests shutdown in case SessionEnding did not finish it, so
            // AppShutdown may run twice in one logoff.
            AppShutdown(
                $"SYSTEM EVENTS: SessionEnded: REASON: {e.Reason}",
                true,
                true);
        }

        /// <summary>
        /// Only one of high or low is handled per call. If both are given, high wins and low is
        /// ignored. If neither is given, nothing is raised, apart from creating the handler the
        /// first time.
        /// </summary>
        public void ALERTHILO_Triggered(SymbolData symData, DateTime DT, double? high = null, double? low = null)
        {
            try
            {
                // The handler is created lazily and shared by all symbols. Notifications never
                // clear on their own (-1 seconds) and use green for a new high and pink for a new
                // low. The check is not locked, so two threads calling at once may each build a
                // handler.
                if (globalHighLowHandler == null)
                {
                    MTAlertBase AlertMethod = new MTAlertBase();
                    AlertMethod.NotifyAutoClearSeconds = -1;
                    AlertMethod.NotifyUpColor = new MTColor((uint)Color.LightGreen.ToArgb());
                    AlertMethod.NotifyDownColor = new MTColor((uint)Color.Pink.ToArgb());
                    globalHighLowHandler = new MTAlertHandler(MTSettings.Alerts.AlertManager, AlertMethod);
                }

                if (high != null)
                {
                    bool success = MTSettings.Alerts.AlertManager.AlertTriggedHighLow(globalHighLowHandler,
                        new AlertTriggerPayload()
                        {
                            Key = ((MTSymbol)symData).Symbol,
                            AlertType = MTAlertType.NewHigh,
                            Symbol = new MTSymbol((MTSymbol)symData),
                            RefValue = (double)high,
                            TriggerValue = (double)high
                        },
                        symData, DT);

                }
                else if (low != null)
                {
                    bool success = MTSettings.Alerts.AlertManager.AlertTriggedHighLow(globalHighLowHandler,
                        new AlertTriggerPayload()
                        {
                            Key = ((MTSymbol)symData).Symbol,
                            AlertType = MTAlertType.NewLow,
                            Symbol = new MTSymbol((MTSymbol)symData),
                            RefValue = (double)low,
                            TriggerValue = (double)low
                        },
                        symData, DT);
                }
            }
            catch (Exception e)
            {
                MTError.AddError(new MTErrorObj(
                    MTErrorObj.ErrorTypes.Error,
                    MTErrorObj.Severities.High,
                    MTErrorObj.Actions.None,
                    null,
                    null,
                    e,
                    $"ALERTHILO_Triggered: symData: {symData} | high={high} | low={low}"));
            }
        }
        #region ActionQueue

        /// <summary>
        /// One queued unit of work for the action queue. It holds either a Command with its Payload
        /// or a CommandDelegate to run, plus who asked for it.
        /// </summary>
        class ActionRec
        {
            public PRIRONOR.Shared.ActionCommand Command;
            public Action CommandDelegate;
            public object Payload;
            public string Requestor;
            public long InstanceID;
            public static long nextInstanceID = 1;

            public ActionRec()
            {
                // Interlocked keeps IDs unique when records are created on several threads. The
                // first record gets 2 because the counter starts at 1 and is incremented before it
                // is read.
                InstanceID = Interlocked.Increment(ref nextInstanceID);  // Just for debugging
            }

            public override string ToString()
            {
                return $"ActionRec: InstanceID={InstanceID} Command={Command} Requestor={Requestor} Payload={(Payload == null ? "NULL" : Payload.ToString())}  CommandDelegate={(CommandDelegate == null ? "NULL" : CommandDelegate.ToString())}";
            }
        }

        //For debugging purposes
        private ActionRec activeActionQueueItem = null;
        private bool activeActionQueueInTimedAction = false;
        private DateTime activeActionQueueLastStartedDT = DateTime.MinValue;      // Actual activity (process item or timed action) began

        private DateTime nextDataConsolidate = DateTime.MinValue;
        /// <summary>
        /// MaxValue means no relogin is due until StartActionQueue sets a real time.
        /// </summary>
        private DateTime nextRelogin = DateTime.MaxValue;  // Initialized in StartActionQueue
        /// <summary>
        /// Data consolidation runs at most once every 4 hours. The value is in ticks, so it
        /// compares directly with DateTime.Ticks.
        /// </summary>
        private long dataConsolidateInterval = TimeSpan.TicksPerHour * 4;

        private long lastNotifyCountTicks = 0;
        private long lastNotifyCount = 0;
        private long lastRequestCount = 0;

        internal long ActionQueueNextTimedAction = 0;
        AutoResetEvent ActionQueueWaitHandle = new AutoResetEvent(false);
        Thread ActionQueueThread = null;
        TQueue<ActionRec> ActionQueue = new TQueue<ActionRec>();

        CheckUpdates quietUpdateChecker = null;
        bool _startupTipOfTheDayShown = false;

        TBNotifyManager _notifyManager = null;
        private HttpAsyncHost _api_HTTPServer = null;
        private object _apiLock = new object();

        #endregion ActionQueue

        #region General Fields

        internal SData SDATA = null;
        internal readonly SNews SNEWS = new SNews();
        internal readonly NotifySubManager StreamSubs = new NotifySubManager();
        internal readonly StreamerSystem StreamSys = new StreamerSystem();

        static PRIRONOR.Util.WinAPI.HookProcedureDelegate _proc = HookCallback;
        static object _hookLock = new object();
        static bool _hookIsDev = false;
        static IntPtr _hookID = IntPtr.Zero;

        static ColorSchemes _colorSchemesConfig = null;
        static ChartColorSets _chartColorSets = null;

        static TimeFrames _timeFrames = null;

        static HolidaySets _holidaySets = null;

        static SMSProviders _smsProviders = null;

        static HelpMapping _helpMapping = null;

        /// <summary>
        /// Registration of windows and the timer etc
        /// </summary>
        public PRIRONOR.RegWin.RegWinManager RWinManager = null;
        MTSpikeFilterManager _spikeFilterManager = null;
        Hashtable _commandLineArgs = new Hashtable();
        List<String> _commandlineFiles = new List<String>();

        /// <summary>
        /// In Startup when the app is starting up
        /// </summary>
        bool _inStartup = true;

        /// <summary>
        /// If this is set to true, the first shutdown request is ignored and the flag is expected
        /// to be cleared, so that a second request is honored.
        /// </summary>
        bool _shutdownInitialRequest = false;  // Needs to be TRUE if you want the very first request to the app to SHUTDOWN to be ignored (like when the new version is loaded and it sends its first request to open to shut down the running app).

        /// <summary>
        /// This is TRUE if the app is restarted with a modified layout such as a directory change (like when a user profile is changed)
        /// </summary>
        bool _inLayoutReload = false;

        #endregion General Fields

        #region Check for Updates

        public Version FullUpdateVer = null;
        public Version BetaUpdateVer = null;
        public Version QuietUpdateVer = null;

        #endregion Check for Updates

        #region Variables
        /// <summary>
        /// Defaults to 96 DPI, the Windows 100% scale, until the real screen DPI is read.
        /// </summary>
        private float _dpiX = 96;
        private float _dpiY = 96;
        #endregion

        public bool InCloseAll { get; private set; } = false;

        /// <summary>
        /// Used to indicate that CheckUpdates appwindow is open at shutdown.
        /// </summary>
        bool InShutdownCheckUpdates = false;

        /// <summary>
        /// Shutdown first phase.  This indicates that we have STARTED saving all application settings to database.  This does not
        /// mean that it is complete, only that the process was started.
        /// </summary>
        bool shutdownBackupStarted = false;

        /// <summary>
        /// Shutdown - This is the completion flag to indicate that all settings have been saved and the process is complete.
        /// If we open window while we are backing up then we need to recheck completion flag and possibly resave
        /// </summary>
        internal bool shutdownBackupComplete = false;

        /// <summary>
        /// If this is true then there isn't a lot of incremental saving or delay between windows closing.  Save all global app settings
        /// and close all windows as quick as possible.
        /// </summary>
        public bool ShutdownFast = false;
        public bool ShutdownSilent = false;

        public bool ExitSaveComplete = false;

        #region Static performance queues

        private TQueue<ActionRec> AppWinQueue = new TQueue<ActionRec>();
        private AutoResetEvent AppWinQueueWaitHandle = new AutoResetEvent(false);
        Thread AppWinThread = null;

        public DateTime LastAppActivity = DateTime.MinValue;
        /// <summary>
        /// Fifteen minutes, in ticks, without user activity counts as idle when compared against
        /// LastAppActivity.
        /// </summary>
        long idlePeriod = TimeSpan.TicksPerMinute * 15;

        public const string AppName = "ChartPattern Trader";
        public FloatingLogo Logo = null;

        #endregion Static performance queus

        private ChartColorSet _validateColorSet = null;

        #region Other


        private DateTime nextGC = DateTime.MinValue;

        #endregion Other

        #region Unknown

        #region old but used


        private Task InitSitesTask = null;

        private Task InitPaintbarsTask = null;

        private Task InitIndicatorsTask = null;

        private Task InitIndicatorsTask2 = null;

        #endregion old but used

        public bool DashboardStaysMinimized = false;

        #endregion

        #region LogFile Handling

        private object sendLogsLock = new object();
        private Task sendLogsTask = null;
        private DateTime sendLogsLastDT = DateTime.MinValue;

        #endregion LogFile Handling
        
        PRIRONOR.Threaded.TQueue<long> TradableStreamers = new TQueue<long>();

        private string AccountChangeOLDValue = null;

        /// <summary>
        /// This is incremented for each window created
        /// while in LayoutCreation and each window decrements it on parse completion and our LayoutCreationLock is notified if the count is 0
        /// This counter is cleared when Layout Creation is complete
        /// Cannot be accessed by multiple threads simultaneously therefor must be done through Interlocked methods
        /// </summary>
        public long LayoutLoadCompletedCounter = 0;
        private MTAlertHandler globalHighLowHandler = null;
        private bool AbortStartup = false;
        private object _timeFramesLock = new object();
        private object _holidaysLock = new object();
        private object _smsLock = new object();
        private object _colorSchemesLock = new object();
        private object _chartColorSetsLock = new object();
        private bool ExitPerformed = false;
        private TDictionary<string, SiteSettingsGeneric> SiteList = new TDictionary<string, SiteSettingsGeneric>();

        private CheckUpdatesRec updateRec = null;
        private bool _checkUpdatesRestart = false;
        public frmSplash Splash = null;

        int HandleCountReqCounter = 0;
        /// <summary>
        /// Holds the last 30 handle-count samples, and the averages buffer holds the last 100
        /// averages.
        /// </summary>
        FIFOQueue HandleCountBuffer = new FIFOQueue(30);
        FIFOQueue HandleCountAvgBuffer = new FIFOQueue(100);

        ChartSubManager _chartSubManager = null;
        CancellationTokenSource DataCleanupCancelSource = null;

        public long newPerformanceCheck = -1;
        public long avgPerformanceCheck = -1;

        #region Public

        /// <summary>
        /// Adds the value only when it is non-empty and not already present, so the list never
        /// holds duplicates. Returns true for any non-empty value, even one that was already in the
        /// list.
        /// </summary>
        internal static bool AddStreamerIfNotEmpty(List<string> streamerList, string value)
        {
            if (!String.IsNullOrEmpty(value)) { if (!streamerList.Contains(value)) streamerList.Add(value); return true; }
            return false;
        }

#endregion

    }
}
