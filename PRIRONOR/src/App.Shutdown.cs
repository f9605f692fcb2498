/*
 * Handles the application's exit path, launching of the external updater, a keyboard hook for
 * chart screenshots, and several lazily loaded configuration objects. Shutdown requests arrive
 * through AppShutdown or AppRestart, which check conditions and queue an AppShutdown action.
 * _appShutdown may first start an automatic backup and return, and on a later pass marks the app
 * as shutting down, saves the layout and runs Application_Exit. Application_Exit stops services in
 * a fixed order behind a progress window before the message loop is ended. UpdateExecute passes a
 * serialized parameter file to the updater, then either waits for its answer or queues shutdown.
 * The configuration properties read XML files once under double-checked locks and fall back to
 * empty or default objects.
 */
using System;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.RScriptBase;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using PRIRONOR.Util.ServerShared;
using System.Runtime.InteropServices;
using System.Linq;
using System.Media;
using PRIRONOR.TaskDialog;
using PRIRONOR.HelpProvider;
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;

namespace PRIRONOR
{
    public partial class App: IActionQueue, IMainApp
    {
        /// <summary>
        /// Reads the virtual key code from the first 32-bit value that lParam points to.
        /// Alt+PrintScreen over an active ChartWindow is handled only when custom print-screen
        /// handling is enabled. The handler marks the window as capturing, repaints it
        /// synchronously on its UI thread, forwards the key to the next hook itself and then copies
        /// the chart image. A press that arrives while a capture is still running is swallowed: the
        /// next hook is not called and 0 is returned.
        /// </summary>
        private static int HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            int result = 0;
            bool callNextHook = true;
            // Windows hook rule: a negative nCode must go straight to the next hook without
            // processing, which the common call at the end does.
            if (nCode >= 0)
            {
                Keys key = (Keys)Marshal.ReadInt32(lParam);
                if (key == Keys.PrintScreen && MTSettings.CHART_CustPrintScreenHandling)
                {
                    Form activeForm = Form.ActiveForm;
                    // 0x104 = WM_SYSKEYDOWN, i.e. Alt+PrintScreen
                    if (activeForm is ChartWindow && wParam == (IntPtr)0x104 && Control.ModifierKeys == Keys.Alt)
                    {
                        ChartWindow CW = activeForm as ChartWindow;
                        if (MTLogging.Level(10))
                            Debug.WriteLine(string.Format("PRINTSCREEN 1 CW.InImageCapture={0}, TEXT={1}", CW.InImageCapture, CW.SafeText), "~INF~");
                        // A second Alt+PrintScreen during a running capture leaves callNextHook
                        // false, so the key is neither forwarded nor handled again.
                        if (CW.InImageCapture)
                            callNextHook = false;
                        else
                        {
                            try
                            {
                                // The flag is true for the repaint and the copy, and the finally
                                // resets it, so a failing refresh or copy cannot leave the window
                                // stuck in capture mode.
                                CW.InImageCapture = true;
                                try
                                {
                                    // Invoke is synchronous: this thread waits until the window
                                    // has repainted on its own thread, so the copy below works
                                    // from a freshly painted chart.
                                    CW.Invoke(new Action(() =>
                                    {
                                        if (MTLogging.Level(10))
                                            Debug.WriteLine(string.Format("PRINTSCREEN 2 (IN INVOKE) CW.InImageCapture={0}, TEXT={1}", CW.InImageCapture, CW.SafeText), "~INF~");
                                        CW.Refresh();
                                        if (MTLogging.Level(10))
                                            Debug.WriteLine(string.Format("PRINTSCREEN 3 (IN INVOKE) CW.InImageCapture={0}, TEXT={1}", CW.InImageCapture, CW.SafeText), "~INF~");
                                    }));
                                    if (MTLogging.Level(10))
                                        Debug.WriteLine(string.Format("PRINTSCREEN 4 CW.InImageCapture={0}, TEXT={1}", CW.InImageCapture, CW.SafeText), "~INF~");
                                    // The key is forwarded here, before the copy, and callNextHook
                                    // is cleared so the common call at the end does not pass it on
                                    // a second time.
                                    result = WinAPI.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
                                    callNextHook = false;
                                    if (MTLogging.Level(10))
                                        Debug.WriteLine(string.Format("PRINTSCREEN 5 CW.InImageCapture={0}, TEXT={1}", CW.InImageCapture, CW.SafeText), "~INF~");
                                    CW.CopyImage(true);
                                    if (MTLogging.Level(10))
                                        Debug.WriteLine(string.Format("PRINTSCREEN 6 CW.InImageCapture={0}, TEXT={1}", CW.InImageCapture, CW.SafeText), "~INF~");
                                }
                                finally
                                {
                                    CW.InImageCapture = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception before the forward leaves callNextHook true, so the
                                // key still reaches the next hook after the error is reported.
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex, null);
                            }
                        }
                        // Still true here only when the capture threw before the key was
                        // forwarded, so the key is passed on below.
                        if (callNextHook)
                        {
                            if (MTLogging.Level(10))
                                Debug.WriteLine("PRINTSCREEN 7", "~INF~");
                        }
                    }
                }
            }
            // Each path that has not already forwarded the key forwards it here, including other
            // keys and negative nCode values.
            if (callNextHook)
                result = WinAPI.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            return result;
        }

        #region "------------------- PRIRONOR VARIABLES -------------------------------"
        /// <summary>
        /// Created on first access with double-checked locking on SDATA. The second null test
        /// inside the lock stops two threads that both saw null from each building a manager.
        /// </summary>
        public MTSpikeFilterManager SpikeFilterManager
        {
            get
            {
                if (_spikeFilterManager == null)
                {
                    lock (SDATA)
                    {
                        if (_spikeFilterManager == null)
                        {
                            _spikeFilterManager = new MTSpikeFilterManager();
                        }
                    }
                }

                return _spikeFilterManager;
            }
        }

        #endregion "---------------------------------------------------------------"

        #region arg parser helper functions

        /// <summary>
        /// Lookups of absent keys return null, as Hashtable does, and the typed getters below rely
        /// on that to fall back to their defaults.
        /// </summary>
        public Hashtable CommandLineArgs 
        {
            get
            {
                return _commandLineArgs;
            }
        }
         
        /// <summary>
        /// Rebuilds the argument line from the process arguments, skipping element 0 (the
        /// executable). Each argument is appended as-is, without quoting, followed by a space. For
        /// example, {exe, "/a", "/b"} gives "/a /b ".
        /// </summary>
        public string CommandLineArgsStr
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                List<string> cmdArgs = Environment.GetCommandLineArgs().ToList();

                for(int i=1; i<cmdArgs.Count;i++)
                {
                    sb.Append(cmdArgs[i]);
                    sb.Append(' ');
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// A missing key or a non-string value gives false; a string value is handed to the
        /// TryParse extension with false as its fallback.
        /// </summary>
        public bool CommandLineGetBool(string key)
        {
            if (CommandLineArgs[key] != null && CommandLineArgs[key] is string)
                return ((string)CommandLineArgs[key]).TryParse(false);
            else
                return false;
        }

        /// <summary>
        /// Same lookup as CommandLineGetBool, with 0 as the fallback for both the missing case and
        /// the parse.
        /// </summary>
        public long CommandLineGetLong(string key)
        {
            if (CommandLineArgs[key] != null && CommandLineArgs[key] is string)
                return ((string)CommandLineArgs[key]).TryParse(0L);
            else
                return 0;
        }

        /// <summary>
        /// The caller's default serves both as the value for an absent or non-string key and as the
        /// TryParse fallback.
        /// </summary>
        public int CommandLineGetInt(string key, int defaultValue = 0)
        {
            if (CommandLineArgs[key] != null && CommandLineArgs[key] is string)
                return ((string)CommandLineArgs[key]).TryParse(defaultValue);
            else
                return defaultValue;
        }

        public List<string> CommandLineGetFiles()
        {
            List<string> outFiles = new List<string>();
            return outFiles;
        }

        public List<string> CommandLineFiles
        {
            get =>  _commandlineFiles;
        }


        #endregion arg parser helper functions
        /// <summary>
        /// The setter logs only real changes; because the field is already updated when the log
        /// line runs, !_inStartup is the previous value.
        /// </summary>
        public bool InStartup
        {
            get 
            { 
                return _inStartup; 
            }
            private set
            {
                if (_inStartup != value)
                {
                    _inStartup = value;
                    if (MTLogging.Level(10))
                        Trace.WriteLine(string.Format("APP.InStartup changed from {0} to {1}", !_inStartup, _inStartup));
                }
            }
        }

        public bool InShutdown 
        {
            // Also reads true as soon as the initial request flag is set, before _inShutdown
            // itself is assigned.
            get
            {
                return _inShutdown || _shutdownInitialRequest;
            }
            set
            {
                ScriptPrompt.InShutdown = true;
                _inShutdown = value;

            }
        }
        public bool InCloseOnly { get; set; }
        public bool InMinimizeAll
        {
            get
            {
                return _inMinimizeAll;
            }
            set
            {
                _inMinimizeAll = value;
            }
        }
        /// <summary>
        /// A time-boxed flag. Setting it true stores a deadline DEACTIVATE_MAX_TICKS ticks (100 ns
        /// each) from now, and the flag reads true until that deadline passes without any further
        /// call. Setting it false stores DateTime.MinValue, so it reads false at once.
        /// </summary>
        public bool InDeactivate
        {
            get 
            {
                return DateTime.UtcNow < _maxDeactivateTime;
            }
            set
            {
                if (value) 
                    _maxDeactivateTime = DateTime.UtcNow.AddTicks(DEACTIVATE_MAX_TICKS);
                else
                    _maxDeactivateTime = DateTime.MinValue;
            }
        }
        /// <summary>
        /// The setter mirrors the flag to ScriptPrompt and pauses window snapping while a reload
        /// runs. AppShutdown refuses normal requests while the flag is true.
        /// </summary>
        public bool InLayoutReload
        {
            get
            {
                return _inLayoutReload;
            }
            set
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("App.InLayoutReload changing from {0} to {1}", _inLayoutReload, value), "~INF~");

                _inLayoutReload = value;
                ScriptPrompt.InLayoutReload = _inLayoutReload;
                MTManagedWindow.SnapWindowsPaused = _inLayoutReload;
            }
        }
        private bool InShowError { get; set; }

        public int ProcessThreadCount { get; private set; }
        public int ProcessHandleCount { get; private set; }
        public int ProcessHandleCountAvg { get; private set; }


        /// <summary>
        /// Pushes the horizontal DPI into the static TaskDialog settings as ratios against 96 DPI.
        /// For example, 144 DPI gives ratios of 1.5. TaskDialog's general DPIRatio follows the X
        /// axis only.
        /// </summary>
        public float DPIX
        {
            get
            {
                return _dpiX;
            }
            set
            {
                _dpiX = value;
                TaskDialog.TaskDialog.DPIX = value;
                TaskDialog.TaskDialog.DPIRatio = value / 96;
                TaskDialog.TaskDialog.DPIRatioX = value / 96;
            }
        }
        public float DPIY
        {
            get
            {
                return _dpiY;
            }
            set
            {
                _dpiY = value;
                TaskDialog.TaskDialog.DPIY = value;
                TaskDialog.TaskDialog.DPIRatioY = value / 96;
            }
        }

        /// <summary>
        /// Based on horizontal DPI only; 120 DPI gives 1.25.
        /// </summary>
        public double DPIRatio { get => DPIX / 96; }

        /// <summary>
        /// Runs the updater executable. Parameters, when given, are serialized to a uniquely named
        /// file in the session update folder, and that file's path goes on the command line as
        /// /Data. With WaitForExit the call blocks until the updater exits, returns whatever the
        /// file then holds (null when there were no parameters) and deletes the file. Without
        /// waiting, the updater also receives mutex and event names, the file is left in place and
        /// an application shutdown is queued.
        /// </summary>
        public string UpdateExecute(object Parameters, bool Elevated, bool WaitForExit = true)
        {
            string upDataFile = null;
            try
            {
                if (Parameters != null)
                {
                    string datajson = Serializer.Serialize(Parameters, true, false);
                    // GetTempFileName creates an empty file in the system temp folder; only its
                    // generated name is reused here, to give the data file a unique name in the
                    // session path.
                    upDataFile = Path.Combine(MTSettings.SessionTempUpdatePath, Path.GetFileName(Path.GetTempFileName()));
                    File.WriteAllText(upDataFile, datajson);
                }

                ProcessStartInfo upStartInfo = new System.Diagnostics.ProcessStartInfo();
                // The "runas" verb set below asks for elevation through UAC, which works only with
                // shell execution.
                upStartInfo.UseShellExecute = true;
                upStartInfo.WorkingDirectory = Environment.CurrentDirectory;
                upStartInfo.FileName = Path.Combine(MTSettings.AppExePath, "MTUpdater.exe");
                if (WaitForExit)
                    upStartInfo.Arguments = "/Data=\"" + upDataFile + "\" /AppName=\"ChartPattern Trader\"";
                else
                    upStartInfo.Arguments = "/Data=\"" + upDataFile + "\" /Mutex=\"CPTraderMtx\" /EventName=\"" + MTSettings.AppEventName + "\" /AppName=\"ChartPattern Trader\"";
                if (Elevated) upStartInfo.Verb = "runas";
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("App.UpdateExecute - EXE EXISTS={0},  FileName=\"{1}\", WorkingDir=\"{2}\", DataFile Param=\"{3}\" ",
                        File.Exists(upStartInfo.FileName), upStartInfo.FileName, upStartInfo.WorkingDirectory, upDataFile));
                Process p = null;
                p = Process.Start(upStartInfo);
                if (WaitForExit)
                {
                    p.WaitForExit();
                    return upDataFile == null ? null : File.ReadAllText(upDataFile);
                }
                else
                {
                    if (MTLogging.Level(10))
                        Trace.WriteLine("APP SHUTDOWN Requested UpdateExecute", "~INF~");
                    // In non-waiting mode the updater keeps running while this process exits. The
                    // exit goes through the action queue rather than happening inline.
                    MTSettings.CurrentApp.AddAction(ActionCommand.AppShutdown);
                }
            }
            catch (Win32Exception ex)
            {
                // Launch failures are always logged; any native error other than the UAC cancel is
                // only logged.
                MTErrorObj.Actions Action = MTErrorObj.Actions.Log;
                switch (ex.NativeErrorCode)
                {
                    case 1223:    //User Cancelled UAC.
                        Action |= MTErrorObj.Actions.ShowToUser; //Notify the user
                        break;   
                }
                MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, 
                    Action, null, null, ex, string.Format("ex.ErrorCode={0} ex.NativeErrorCode={1}, ex.HelpLink={2}", ex.ErrorCode, ex.NativeErrorCode, ex.HelpLink));
                MTError.AddError(e);
            }
            finally
            {
                // Only waiting mode deletes the file; in the other mode the updater was given this
                // path and may still read it after this method returns.
                if (WaitForExit && upDataFile != null)
                {
                    File.Delete(upDataFile);
                }
            }
            // Reached in non-waiting mode and after a Win32 launch failure. Other exception types
            // pass to the caller once the finally has run.
            return null;
        }

        /// <summary>
        /// Restarts by asking the updater to relaunch this executable with the current argument
        /// line. The updater runs with the same elevation as this process, and the call does not
        /// wait. UpdateExecute also queues AppShutdown through MTSettings.CurrentApp before this
        /// method queues its own. The early returns on _inShutdown in _appShutdown and on
        /// ExitPerformed in Application_Exit keep a repeated request from redoing the teardown.
        /// </summary>
        public bool AppRestart(string requestor = null)
        {
            try
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("APP RESTART Requested{0}", requestor == null ? "" : " by " + requestor), "~INF~");

                CheckUpdatesRec rec = new CheckUpdatesRec();
                rec.RestartExePath = Application.ExecutablePath;
                rec.RestartExeParams = CommandLineArgsStr;
                UpdateExecute(rec, WinAPI.IsAdmin, false);

                if (MTLogging.Level(10))
                    Trace.WriteLine("APP SHUTDOWN Requested - App Restart", "~INF~");

                AddAction(ActionCommand.AppShutdown, null, requestor);
                return true;
            }
            catch (Exception ex) { MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex, null)); }
            return false;
        }

        /// <summary>
        /// Entry point for shutdown requests; it returns true only when an AppShutdown action was
        /// queued. Fast or absolute requests skip every check, and a fast request also sets
        /// ShutdownFast. Normal requests are refused during a layout reload or while an exit-time
        /// update prompt is pending. They ask the user to confirm unless a shutdown is already
        /// under way, and may turn into an update prompt instead of an exit.
        /// </summary>
        public bool AppShutdown(string requestor = null, bool absolute = false, bool _fastShutdown = false)
        {
            if ((!_fastShutdown && !absolute && InLayoutReload))
                return false;

            if (_fastShutdown)
                ShutdownFast = true;

            if (!_fastShutdown && !absolute)
            {
                if (InShutdownCheckUpdates)
                    return false;
                if (MTLogging.Level(10))
                    Trace.WriteLine("APP SHUTDOWN Requested 1", "~INF~");

                if (!_fastShutdown && !absolute && !InShutdown)
                {
                    if (!MTSettings.CurrentApp.PromptExit())
                        return false;
                }

                // An exit-time update check applies when startup checks are off or a one-time exit
                // check was requested. It prompts when the one-time flag is set, when beta updates
                // are shown and a known beta version differs from the last recorded one, or
                // otherwise when a known full version differs from the last recorded one. For
                // example, with betas hidden, a known FullUpdateVer and a null LastFullVer, chkUpd
                // becomes true.
                if ((!_fastShutdown && !absolute) && (!InShutdown) && (!MTSettings.CheckUpdatesOnStartup || MTSettings.CheckUpdatesOnExitONETIME))
                {
                    bool chkUpd = MTSettings.CheckUpdatesOnExitONETIME;
                    if (MTSettings.ShowBetaUpdates && BetaUpdateVer != null && (MTSettings.LastBetaVer == null || MTSettings.LastBetaVer != BetaUpdateVer))
                        chkUpd = true;
                    else if (FullUpdateVer != null && (MTSettings.LastFullVer == null || MTSettings.LastFullVer != FullUpdateVer))
                        chkUpd = true;

                    if (chkUpd)
                    {
                        // While this is set, later normal requests return false at the check
                        // above. This request also reports false because the update prompt takes
                        // over from here.
                        InShutdownCheckUpdates = true;
                        MTSettings.CurrentApp.PromptFullUpdate(true, false, true);
                        return false;
                    }
                }
            }
            AddAction(ActionCommand.AppShutdown, null, requestor);
            return true;
        }

        /// <summary>
        /// Runs the real shutdown, in two passes when an automatic backup is due. The first pass
        /// starts the backup and returns, and its finally marks the backup step complete, so a
        /// later call skips the backup block. A later call then runs the exit sequence: it sets
        /// InShutdown, logs uptime, saves the layout if a user session is loaded, runs
        /// Application_Exit and ends the message loop.
        /// </summary>
        private void _appShutdown()
        {
            try
            {
                if (MTSettings.IsAppLoggedIn)
                {
                    Trace.WriteLine(string.Format(
                        "**************** \r\n" +
                        "\t\t***************APP SHUTDOWN _appShutdown: shutdownFast={0}, "
                        + "_inShutdown={1}, IsAppLoggedIn=TRUE, AUTOBACKUP_Enabled={2}, "
                        + "AUTOBACKUP_SessionStart={3}, EULASigned={4}, IsDevRapidStart={5}, shutdownBackupComplete={6} ****************\r\n",
                        ShutdownFast, _inShutdown, MTSettings.AUTOBACKUP_Enabled, MTSettings.AUTOBACKUP_SessionStart, MTSettings.EULASigned, MTSettings.IsDevRapidStart, shutdownBackupComplete)
                        , "~INF~");
                    if (MTSettings.AUTOBACKUP_Enabled &&
                        !MTSettings.AUTOBACKUP_SessionStart &&
                        MTSettings.EULASigned &&
                        !MTSettings.IsDevRapidStart &&
                        !shutdownBackupComplete)
                    {
                        // Guards a call that enters while another pass is still inside this block.
                        // Calls made in sequence never reach it, because the finally below has
                        // already set shutdownBackupComplete.
                        if (shutdownBackupStarted)
                        {
                            Trace.WriteLine(string.Format("**************** APP SHUTDOWN already started.  Backup has been started ****************"), "~INF~");
                            return;
                        }
                        shutdownBackupStarted = true;

                        // A backup is due when the shutdown is not fast and once-a-day mode is
                        // off, no backup was ever recorded, or the last backup falls on an earlier
                        // local date. The stored date is treated as UTC and shifted by the current
                        // local offset (Now.Ticks minus UtcNow.Ticks). For example, at UTC−5 a
                        // backup at 02:00 UTC on the 10th becomes 21:00 on the 9th local time, so
                        // a shutdown on the 10th local time runs a new backup.
                        if (!ShutdownFast && (!MTSettings.AUTOBACKUP_OnceADay ||
                            (MTSettings.AUTOBACKUP_LastBackupDate == DateTime.MinValue ||
                             (new DateTime(MTSettings.AUTOBACKUP_LastBackupDate.Ticks + (DateTime.Now.Ticks - DateTime.UtcNow.Ticks)).Date < DateTime.Now.Date))))
                        {
                            Trace.WriteLine(string.Format("**************** APP SHUTDOWN: Starting Backup "), "~INF~");
                            MTSettings.AutoBackup(true);
                            return;
                        }
                    }
                }
                else Trace.WriteLine(string.Format(
                        "**************** \r\n" +
                        "\t\t***************APP SHUTDOWN _appShutdown: shutdownFast={0}, "
                        + "_inShutdown={1}, IsAppLoggedIn=FALSE, IsDevRapidStart={2} ****************\r\n",
                        ShutdownFast, _inShutdown, MTSettings.IsDevRapidStart)
                        , "~INF~");
            }
            catch (Exception ex) { MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null)); }
            finally
            {
                // Also runs after both early returns above, so the backup step is attempted at
                // most once and the next call goes on to the exit sequence.
                shutdownBackupComplete = true;
            }

            // Tests the field rather than the InShutdown property, which is also true on the
            // initial request flag; this stops the exit sequence from running twice.
            if (_inShutdown)
            {
                Trace.WriteLine(string.Format("**************** APP SHUTDOWN: In shutdown. skip"), "~INF~");
                return;
            }
            
            InShutdown = true;
            // A full fence, so the flag write is not reordered past the teardown work that
            // follows.
            Thread.MemoryBarrier();

            Trace.WriteLine(string.Format("**************** APP SHUTDOWN Initiated: App Ver = {0} ****************", MTSettings.AppVersion), "~INF~");
            Trace.WriteLine(string.Format("SYSTEM INFO: **** {0}", MTSettings.SystemInfoLog), "~INF~");
            var upTime = WinAPI.GetUpTime();
            var appTime = DateTime.UtcNow - MTSettings.APP_StartTime;
            Trace.WriteLine(string.Format("******** SYSTEM UP TIME: {0}   {1} day(s), {2} hour(s), {3} minute(s), {4} second(s)", upTime, upTime.Days, upTime.Hours, upTime.Minutes, upTime.Seconds));
            Trace.WriteLine(string.Format("******** APP UP TIME: {0}   {1} day(s), {2} hour(s), {3} minute(s), {4} second(s)", appTime, appTime.Days, appTime.Hours, appTime.Minutes, appTime.Seconds));
            Trace.WriteLine("******** SDATA INFO: " + SData.Current?.LogInfo(true));

            // The layout is saved only when startup was not aborted and a logged-in user's data is
            // loaded.
            if (!AbortStartup && MTSettings.IsAppLoggedIn && MTSettings.IsUserLoaded)
            {
                SaveLayout(true);
            }

            // Called directly and then detached from Application.ApplicationExit, so if it was
            // subscribed there, Application.Exit below does not run it a second time.
            Application_Exit(null, new EventArgs());
            Application.ApplicationExit -= new EventHandler(Application_Exit);

            // If ending the message loop throws, the error is logged and the process is killed, so
            // an exception here does not leave it running.
            try
            {
                // On Mono the windows' forms and loop are the shared UI thread's: they end there, and
                // so does the process, as Program.Main ends it after its loop (a modal box's loop
                // open meanwhile takes the quit that the outer one would need).
                if (UIThreadSyncContext.Shared != null) UIThreadSyncContext.Shared.Post(a => { Application.Exit(); Environment.Exit(0); }, null);
                else Application.Exit();
            }
            catch (Exception ex) { Trace.WriteLine(string.Format("Application.Exit() ERROR: {0}", ex.CleanStackTrace())); Process.GetCurrentProcess().Kill(); }
        }

        #region "----------------------------- CLEANUP ----------------------------" //AppShutdown

        /// <summary>
        /// Tears the application down in a fixed order behind a progress window, and runs only once
        /// because of ExitPerformed. Notification, speech, hotkey, API server and alert services
        /// stop first. Streamers are killed before all windows close, settings are saved, and then
        /// streamers, shared data, the memory map, news and drawing storage are shut down and
        /// temporary folders cleared. Finally Close is queued and the UI and queue threads get a
        /// bounded wait. An exception skips the remaining steps and is logged, and the finally
        /// always ends the progress window.
        /// </summary>
        public void Application_Exit(object sender, EventArgs e)
        {
            Trace.WriteLine("**************** APP SHUTDOWN STARTED: Application_Exit ****************", "~INF~");
            ProgressWindow pw = null;
            try
            {
                // ExitPerformed is set before any teardown, so a second call returns at once; its
                // finally sees a null progress window and does nothing.
                if (ExitPerformed) return;
                ExitPerformed = true;

                string shutdMessage = MTTranslate.Main.GetMiscString("SHUTTINGDOWN", "{0} is shutting down. Please wait!!!", true);
                shutdMessage = string.Format(shutdMessage, "ChartPattern Trader");


                // Progress climbs 0, 2, 25, 40, 75, 85, 95 and 100 as the stages finish, shown in
                // a window centered on the primary screen.
                int percentCompleted = 0;
                pw = ProgressWindow.CreateInThread(shutdMessage);
                pw.CenterIt(Screen.PrimaryScreen.Bounds.Center());
                pw.BeginDisplay();
                pw.Update(shutdMessage, percentCompleted, true);
                pw.BringToFrontAsync();

                SymbolDataNotificationQueue.Stop();
                // Speech failures are logged without stopping the teardown. The other steps have
                // no such guard, so an exception in any of them skips everything after it.
                try
                {
                    TextToSpeech.Stop();
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                }
                HotkeyGlobalWin.Stop();
                MTTradeManager.Current.StopNotifications();
                ChartWindow.CleanCapPositions(3);
                LocateReserve.KillClearStreet = true;
                LocateReserve.KillLocateSpentThread = true;
                Trace.WriteLine("**************** Turn Off Streaming API SERVER ****************", "~INF~");
                API_WSStop("Main Application Closing");
                Trace.WriteLine("**************** Turn Off HTTP SERVER ****************", "~INF~");
                API_HTTPStop();

                // Cancelled here so background cleanup stops early, and cancelled again just
                // before the memory map is closed.
                if (DataCleanupCancelSource != null)
                    DataCleanupCancelSource.Cancel();

                Trace.WriteLine("**************** Turn Off ALERTS ****************", "~INF~");
                if (MTSettings.Alerts != null && MTSettings.Alerts.AlertManager != null)
                    MTSettings.Alerts.AlertManager.Stop();

                if (_notifyManager != null) 
                    NotifyManager.Shutdown();

                percentCompleted = 2;
                pw.Update(shutdMessage, percentCompleted, true);

                Trace.WriteLine("**************** KILL of streamers ****************", "~INF~");
                // Streamers are killed before the windows close, and their disposal waits until
                // after every window is gone.
                StreamSys.KillAll();

                Trace.WriteLine("**************** Closing ALL Windows ****************", "~INF~");
                // Receives the progress window so the progress can advance while the windows
                // close.
                RWinManager.CloseAllWindows(false, pw, 23);

                if (MTSettings.CurrentApp.Logo != null)
                {
                    MTSettings.CurrentApp.Logo.Close();
                }

                // ExitSaveComplete keeps settings from being saved a second time if this step is
                // reached again.
                if (!this.ExitSaveComplete)
                {
                    MTSettings.Save(true);
                    this.ExitSaveComplete = true;
                }

                pw.BringToFrontAsync();

                percentCompleted = 25;
                pw.Update(shutdMessage, percentCompleted, true);
                Trace.WriteLine("**************** CLOSED ChartPattern Trader ****************", "~INF~");
                Trace.WriteLine("**************** disposing of streamers ****************", "~INF~");
                StreamSys.Dispose();

                Trace.WriteLine("**************** Shutting down QSHARP ****************", "~INF~");
                if (TORREREN_SharedData.IsInitialized)
                    TORREREN_SharedData.Shutdown();

                percentCompleted = 40;
                pw.Update(shutdMessage, percentCompleted, true);

                Trace.WriteLine("**************** Closing SDATA ****************", "~INF~");
                Sounds.Shutdown();
                if (DataCleanupCancelSource != null)
                    DataCleanupCancelSource.Cancel();

                // Closed only after streamers and shared data are down, since those come before it
                // in this sequence.
                SDATA.CloseMMF();

                percentCompleted = 75;
                pw.Update(shutdMessage, percentCompleted, true);
                SNEWS.Close();

                percentCompleted = 85;
                pw.Update(shutdMessage, percentCompleted, true);

                MTSettings.SDRAWClose(true);
                MTSettings.ClearSessionTempFolder(MTSettings.ClearTempFlags.Misc | MTSettings.ClearTempFlags.Compile);
                percentCompleted = 95;
                pw.Update(shutdMessage, percentCompleted, true);

                Trace.WriteLine(string.Format("GDI+ RESOURCES: PaintBox: BRUSHES Created={0} Disposed={1} | PENS Created={2} Disposed={3} | FONTS Created={4} Disposed={5} | GRAPHICS Created={6} Disposed={7}",
                    global::PRIRONOR.Util.Paintbox.CreatedBrushes, global::PRIRONOR.Util.Paintbox.DisposedBrushes,
                    global::PRIRONOR.Util.Paintbox.CreatedPens, global::PRIRONOR.Util.Paintbox.DisposedPens,
                    global::PRIRONOR.Util.Paintbox.CreatedFonts, global::PRIRONOR.Util.Paintbox.DisposedFonts,
                    global::PRIRONOR.Util.Paintbox.CreatedSharedGraphics, global::PRIRONOR.Util.Paintbox.DisposedSharedGraphics)
                    , "~INF~");

                // The error handler is detached before the final steps, so errors from here on are
                // not routed to this instance's handler.
                MTError.OnError -= new MTError.OnErrorHandler(MTError_OnError);
                this.AddAction(ActionCommand.Close);
                // Each join is capped at 2 seconds, so a hung thread delays exit by at most about
                // 4 seconds instead of blocking it.
                AppWinThread.Join(2000);
                ActionQueueThread.Join(2000);


                var upTime = WinAPI.GetUpTime();
                var appTime = DateTime.UtcNow - MTSettings.APP_StartTime;
                Trace.WriteLine(string.Format("******** SYSTEM UP TIME: {0}   {1} day(s), {2} hour(s), {3} minute(s), {4} second(s)", upTime, upTime.Days, upTime.Hours, upTime.Minutes, upTime.Seconds));
                Trace.WriteLine(string.Format("******** APP UP TIME: {0}   {1} day(s), {2} hour(s), {3} minute(s), {4} second(s)", appTime, appTime.Days, appTime.Hours, appTime.Minutes, appTime.Seconds));
                Trace.WriteLine("******** SYSTEM INFO: **** " + MTSettings.SystemInfoLog, "~INF~");
                Trace.WriteLine("******** CPU: " + CPUUsage.GetProcessorInfo(), "~INF~");
                Trace.WriteLine(string.Format("**************** APP EXIT - LAST LINE: App Ver = {0} UTC: {1} ****************\n\n\n", MTSettings.AppVersion, DateTime.UtcNow), "~INF~");

                percentCompleted = 100;
                pw.Update(shutdMessage, percentCompleted, true);
            }
            catch (Exception exx)
            {
                MTErrorObj error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                    null, null, exx, null);
                MTError.AddError(error);
            }
            finally
            {
                // Runs even after an exception, so the progress window is ended whether or not the
                // teardown finished.
                if (pw != null)
                    pw.EndDisplay();
                pw = null;
            }
        }

        #endregion "------------------------------------------------------------"

        #region work with app settings and application config constellation

        /// <summary>
        /// Loaded once under _colorSchemesLock. When custom grid colors are set, the custom file is
        /// read without encryption, and an empty result counts as missing. It then falls back to
        /// the standard file read with the application's crypto object. If that also yields no
        /// schemes, a built-in set of four is kept in memory: a plain scheme, a DOM scheme and two
        /// Level II schemes.
        /// </summary>
        internal ColorSchemes ColorSchemes
        {
            get
            {
                if (_colorSchemesConfig == null)
                {
                    lock (_colorSchemesLock)
                    {
                        if (_colorSchemesConfig == null)
                        {
                            if (MTSettings.CustGridColorSet)
                            {
                                _colorSchemesConfig = MTConfigBase.Open<ColorSchemes>(Path.Combine(MTSettings.AppDataPath, "CUSTColorSchemes.xml"), new CryptoCLEAR(), new System.Threading.ReaderWriterLockSlim(), false);
                                // A custom file that opens but has no schemes is dropped, so the
                                // standard file is tried next.
                                if (_colorSchemesConfig != null && (_colorSchemesConfig.Schemes == null || _colorSchemesConfig.Schemes.Count == 0))
                                    _colorSchemesConfig = null;
                            }
                            if (_colorSchemesConfig == null)
                            {
                                _colorSchemesConfig = MTConfigBase.Open<ColorSchemes>(Path.Combine(MTSettings.AppDataPath, "colorschemes.xml"), MTSettings.AppCryptObj, new System.Threading.ReaderWriterLockSlim(), false);
                                // The null-conditional makes a failed open and a null scheme list
                                // lead to the same built-in defaults as an empty list.
                                if (_colorSchemesConfig?.Schemes == null || _colorSchemesConfig.Schemes.Count == 0)
                                {
                                    ColorSchemes defaultSchemes = new ColorSchemes();
                                    // The plain scheme uses its default property values, and each
                                    // other default appends its styles to that same default
                                    // GridStyles string.
                                    defaultSchemes.Schemes.Add(new ColorScheme());
                                    // the depth of market windows' scheme (MTLayoutDOM.ColorSchemeID), its styles named as DOMColorScheme reads them
                                    defaultSchemes.Schemes.Add(new ColorScheme() { ID = "DOMDEFAULT", Name = "DOM Standard", Type = ColorSchemeType.DOM,
                                        GridStyles = new ColorScheme().GridStyles + "HasBid{BackColor:200, 255, 200;ForeColor:Black;}\tHasAsk{BackColor:255, 210, 210;ForeColor:Black;}\tEmptyBid{BackColor:235, 250, 235;}\tEmptyAsk{BackColor:250, 235, 235;}\t"
                                            + "Volume{BackColor:235, 235, 250;ForeColor:Black;}\tGenPrice{BackColor:White;ForeColor:Black;}\tCurrentPrice{BackColor:Gold;ForeColor:Black;}\tCurrentPosPrice{BackColor:Orange;ForeColor:Black;}\t" });
                                    // the level II windows' schemes (LevelIIWindow's default ID first), one style per price level as SetColorScheme
                                    // walks them, each row's lines its border (which the window sets to width 0 when grid lines are off)
                                    string levels(params string[] backs) => new ColorScheme().GridStyles + string.Concat(System.Linq.Enumerable.Select(backs,
                                        (back, n) => "Level" + n + "{BackColor:" + back + ";ForeColor:Black;Border:Flat,1,ControlDark,Both;}\t"));
                                    // The local levels helper numbers styles from 0 in argument
                                    // order. For example, levels("Yellow", "LimeGreen") appends
                                    // "Level0{BackColor:Yellow;…}\t" and then
                                    // "Level1{BackColor:LimeGreen;…}\t", each with a black
                                    // foreground and a flat 1-pixel ControlDark border on both
                                    // sides.
                                    defaultSchemes.Schemes.Add(new ColorScheme() { ID = "LIIDEFAULT", Name = "Level II Standard", Type = ColorSchemeType.LevelII,
                                        GridStyles = levels("Yellow", "LimeGreen", "Pink", "SkyBlue", "Orange") });
                                    defaultSchemes.Schemes.Add(new ColorScheme() { ID = "LIIPASTEL", Name = "Level II Pastel", Type = ColorSchemeType.LevelII,
                                        GridStyles = levels("LightYellow", "PaleGreen", "MistyRose", "LightBlue", "PeachPuff") });
                                    // The defaults are kept in memory only; nothing here writes
                                    // them back to colorschemes.xml.
                                    _colorSchemesConfig = defaultSchemes;
                                }
                            }

                        }
                    }
                }
                return _colorSchemesConfig;
            }
        }
        /// <summary>
        /// Same double-checked loading as the other settings; a null result from the open is
        /// replaced by a new default ChartColorSets.
        /// </summary>
        internal ChartColorSets ChartColorSets
        {
            get
            {
                if (_chartColorSets == null)
                {
                    lock (_chartColorSetsLock)
                    {
                        if (_chartColorSets == null)
                        {
                            _chartColorSets = MTConfigBase.Open<ChartColorSets>(Path.Combine(MTSettings.AppDataPath, "chartcolorsets.xml"), MTSettings.AppCryptObj, new System.Threading.ReaderWriterLockSlim(), false);
                            if (_chartColorSets == null)
                            {
                                _chartColorSets = new ChartColorSets();
                            }
                        }
                    }
                }
                return _chartColorSets;
            }
        }
        /// <summary>
        /// Loaded once under _timeFramesLock; a null open result becomes a new default TimeFrames.
        /// </summary>
        internal TimeFrames TimeFrames
        {
            get
            {
                if (_timeFrames == null)
                {
                    lock (_timeFramesLock)
                    {
                        if (_timeFrames == null)
                        {
                            _timeFrames = MTConfigBase.Open<TimeFrames>(Path.Combine(MTSettings.AppDataPath, "timeframes.xml"), MTSettings.AppCryptObj, new System.Threading.ReaderWriterLockSlim(), false);
                            if (_timeFrames == null)
                            {
                                _timeFrames = new TimeFrames();
                            }
                        }
                    }
                }
                return _timeFrames;
            }
        }
        /// <summary>
        /// Unlike the other settings, load exceptions are caught here, logged and shown to the
        /// user, and replaced by an empty set. The fallback is given its own ReaderWriterLockSlim
        /// as ConfigLock, matching the kind of lock the file-loaded case is handed.
        /// </summary>
        internal HolidaySets HolidaySets
        {
            get
            {
                if (_holidaySets == null)
                {
                    lock (_holidaysLock)
                    {
                        if (_holidaySets == null)
                        {
                            try
                            {
                                _holidaySets = MTConfigBase.Open<HolidaySets>(Path.Combine(MTSettings.AppDataPath, "holidays.xml"), MTSettings.AppCryptObj, new System.Threading.ReaderWriterLockSlim(), false);
                            }
                            catch (Exception ex)
                            {
                                MTError.AddError(new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex, null));
                            }
                            if (_holidaySets == null)
                            {
                                _holidaySets = new HolidaySets();
                                _holidaySets.ConfigLock = new ReaderWriterLockSlim();
                            }
                        }
                    }
                }
                return _holidaySets;
            }
        }
        /// <summary>
        /// Loaded once under _smsLock; a null open result becomes a new default SMSProviders.
        /// </summary>
        internal SMSProviders SMSProviders
        {
            get
            {
                if (_smsProviders == null)
                {
                    lock (_smsLock)
                    {
                        if (_smsProviders == null)
                        {
                            _smsProviders = MTConfigBase.Open<SMSProviders>(Path.Combine(MTSettings.AppDataPath, "SMSProviders.xml"), MTSettings.AppCryptObj, new System.Threading.ReaderWriterLockSlim(), false);
                            if (_smsProviders == null)
                            {
                                _smsProviders = new SMSProviders();
                            }
                        }
                    }
                }
                return _smsProviders;
            }
        }
        /// <summary>
        /// Lock-free lazy creation. For core developers a fixed developer-machine file is used when
        /// it exists, and otherwise the file in the app data folder. CompareExchange installs a new
        /// instance only while the field is still null, so the thread that loses a race leaves its
        /// instance unused and returns the winner's.
        /// </summary>
        internal HelpMapping HelpMapping
        {
            get
            {
                if (_helpMapping == null)
                {
                    string helpMapDataDevPath = $@"C:\JalveLor\PRIRONOR\AppData\{"HelpMapping.xml"}";
                    string helpMapDataPath = MTSettings.IsCoreDeveloper && File.Exists(helpMapDataDevPath) ? helpMapDataDevPath : Path.Combine(MTSettings.AppDataPath, "HelpMapping.xml");
                    // Each thread that saw null constructs a HelpMapping before the exchange, even
                    // though only one instance is kept.
                    if ((HelpMapping)Interlocked.CompareExchange(ref _helpMapping, new HelpMapping(helpMapDataPath), null) == null)
                    { }
                }
                return _helpMapping;
            }
        }
        #endregion work with app settings and application config constellation

    }
}
