using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Util;
using static PRIRONOR.Util.MTErrorObj;
using static PRIRONOR.Util.MTError;
using System.Diagnostics;

namespace PRIRONOR.Shared {
    /// <summary>
    /// Debounces repeated requests for one action. delayedRestartCount counts requests made while a
    /// run is pending or active. Only the request that takes it from 0 to 1 schedules the work, and
    /// when the count is above 1 at the end of a run, the action runs once more.
    /// </summary>
    public class MTDelayedAction {
        /// <summary>
        /// Static and shared by all instances: delays above this many milliseconds get a dedicated
        /// LongRunning thread rather than a pool thread.
        /// </summary>
        public static int minLongRunningMS { get; set; } = 90;

        public Func<SynchronizationContext> GetSyncContext;
        private SynchronizationContext _syncContext = null;
        public MTErrorObj.Actions ErrorAction = MTErrorObj.Actions.None;
        public Func<Exception, MTErrorObj.Actions, MTErrorObj.Actions> ErrorHandler = null;
        bool codeStarted = false;
        long delayedRestartCount = 0;
        public CancellationToken CancelToken = new CancellationToken(false);

        public SynchronizationContext SyncContext { get { return _syncContext; } }
        public long StartDelay { get; set; }
        public long RestartDelay { get; set; }
        public string LogText { get; set; }
        public string RestartLogText { get; set; }
        /// <summary>
        /// Sleeps in steps of at most 100 ms so that cancellation is seen within about 100 ms. An
        /// argument of 0 means RestartDelay.
        /// </summary>
        public void Sleep(long timeToSleep = 0) {
            if (timeToSleep == 0) timeToSleep = RestartDelay;
            while (timeToSleep > 0 && !CancelToken.IsCancellationRequested) {
                int ms = (int)Math.Min(timeToSleep, 100);
                timeToSleep -= ms;
                Thread.Sleep(ms);
            }
        }
        public long ActiveCount => delayedRestartCount;
        public MTDelayedAction() { }
        public MTDelayedAction(int restartDelay, string logText, string restartLogText = null) : this() {
            RestartDelay = restartDelay;
            LogText = logText;
            RestartLogText = restartLogText;
        }
        public MTDelayedAction(int restartDelay, string logText, SynchronizationContext syncContext ) : this() {
            RestartDelay = restartDelay;
            LogText = logText;
            _syncContext = syncContext;
        }

        /// <summary>
        /// Use: To call/start specific code as a delayed task and prevent multiple restarts if others requests are done while is active or waiting to call.
        /// When code is called as delayed task and no ignoreIfActive restart requests are also made both delayed task are called, the way to avoid this is using 
        /// pattern #2 explained per above. Also if restart is for highly volatile UI re-layout with complex operations like multiple invalidations or reset of data
        /// must be considered by the caller and better done just once by indirect instance calls using this option.
        /// Patterns of use and feactures: 
        /// 1) Calling the code triggered by a continuos public request event that is actually triggered outside the UI thread,
        ///    for example a tick or a request for a change when a data stream is received. The caller cannot assume is uses a UI context.
        ///    The code/action must run in the UI context. 
        ///    To manage when code could be restarted use RestartDelay, to wait when code could be called use StartDelay.
        ///    There is no need to check for InvokeRequired because the code is scheduled to a Task managed by the default scheduler.
        /// 2) Managing code that are or trigger highly Volatile UIs to manage delays before call to prevent multiple invocation.
        ///    To manage UIs Actions that trigger drawings update execution but with multiple sources scattered from external to the class.
        ///    Use this pattern when you know could be risky because there could be cases of UIs with high degree of volatility. 
        ///    Use ignoreIfActive = true for that part of the hosting class involved when the indirect parameters producing the UI rebuild has been modified.
        /// </summary>
        /// <param name="code">Action to be done/executed every time to delay.</param> 
        /// <param name="ignoreIfActive">Indicates that actions form this indirect(2) call will be ignored or delayed. So it always run after the current/last active.</param> 
        public void ActionDelayedRestart(Action code, bool ignoreIfActive = false) {
            if (code == null) return;
            // While a run is pending and has not yet started the code, extra requests are dropped
            // without counting. Once the code has started they are counted so that they cause one
            // more run. ignoreIfActive drops them in both cases.
            if ((ignoreIfActive || !codeStarted) && delayedRestartCount > 0) return;
            // Only the first increment owns the schedule. Later callers just add to the count that
            // is checked when the run ends.
            if (Interlocked.Increment(ref delayedRestartCount) == 1) {
                codeStarted = false;
                bool tryAgain = false;
                SynchronizationContext syncRef = null;
                if (SyncContext != null) syncRef = SyncContext; else if (GetSyncContext != null) syncRef = GetSyncContext();
                // The code is run on the context right away only when there is no start delay.
                // Otherwise a task waits first and then posts, or runs the code itself when there
                // is no context.
                if (StartDelay > 0 || syncRef == null)
                    tryAgain = _actionDelayedRestartTask(code, syncRef);
                else
                    tryAgain = _actionDelayedRestartUI(syncRef, code);
                // Posting failed, so this thread handles the counter itself: it waits
                // RestartDelay, resets the count, and tries again once if more requests came in.
                if (!tryAgain) {
                    if ( MTLogging.Level(10) && !String.IsNullOrWhiteSpace(RestartLogText)) Trace.WriteLine(String.Format("MTDelayedAction.ActionDelayedRestart. UNALBE TO CALL Code for {0}, RestartLog: {1}, Stack:\r\n {2}", LogText, RestartLogText, MiscUtil.StackTrace), "~WRN~");
                    long currentCount = 0;
                    bool waitToCheck = CancelToken.IsCancellationRequested;
                    if (!waitToCheck && delayedRestartCount != 0) Sleep(0);
                    waitToCheck = waitToCheck || CancelToken.IsCancellationRequested;
                    // The count is reset to 0 before the retry so that the recursive call becomes
                    // the new first request.
                    if ((currentCount = Interlocked.Exchange(ref delayedRestartCount, 0)) > 1 && !waitToCheck) {
                        if (MTLogging.Level(10) && !String.IsNullOrWhiteSpace(RestartLogText)) Trace.WriteLine(String.Format("MTDelayedAction.ActionDelayedRestart. RESTART {0} : delayedRestartCount={1}", RestartLogText, currentCount), "~INF~");
                        ActionDelayedRestart(code, true);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns true, because the work is scheduled without waiting. Failure handling
        /// happens later in the finally block.
        /// </summary>
        private bool _actionDelayedRestartTask(Action code, SynchronizationContext context = null) {
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                bool called = false;
                try {
                    if (StartDelay != 0) Sleep(StartDelay);
                    if (context == null) {
                        codeStarted = true;
                        code();
                    } else
                        called = _actionDelayedRestartUI(context, code);
                } finally {
                    // called is true only after a successful post, and in that case the posted
                    // delegate's finally block owns the restart logic. Otherwise this task does
                    // it, so that the count is never left nonzero.
                    if (!called) {
                        long currentCount = 0;
                        bool waitToCheck = false;
                        bool cancelled = CancelToken.IsCancellationRequested;
                        if (!cancelled && delayedRestartCount > 0 ) {
                            Sleep(0);
                            waitToCheck = true;
                            cancelled = cancelled || CancelToken.IsCancellationRequested;
                        }
                        if ((currentCount = Interlocked.Exchange(ref delayedRestartCount, 0)) > 1 && !cancelled ) {
                            // Ensures the RestartDelay wait happens once before a restart, even
                            // when the count was 0 at the first check.
                            if (!waitToCheck) { Sleep(0); cancelled = cancelled || CancelToken.IsCancellationRequested; }
                            if (!cancelled ) {
                                if (MTLogging.Level(10) && !String.IsNullOrWhiteSpace(RestartLogText)) Trace.WriteLine(String.Format("MTDelayedAction.ActionDelayedRestartTask. RESTART {0} : delayedRestartCount={1}", RestartLogText , currentCount), "~INF~");
                                ActionDelayedRestart(code, true);
                            }
                        }
                    }
                }
            }, CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default).LogExceptions(LogText);
            return true;
        }
        /// <summary>
        /// Returns false when there is no context or when Post throws, for example because the
        /// window's context is gone. Callers then fall back to their own restart handling.
        /// </summary>
        private bool _actionDelayedRestartUI(SynchronizationContext context, Action code) {
            try {
                if (context == null) return false;
                // The delegate runs later on the context's thread, so exceptions from code are
                // handled here and not by the caller.
                context.Post((a) => {
                    Actions ErrorActionStep = 0;
                    try {
                        codeStarted = true;
                        code();
                    } catch (System.ComponentModel.InvalidAsynchronousStateException ei) {
                        // A lost target thread defaults to Reload. The ErrorHandler may replace
                        // that action, and 0 from it suppresses the error object.
                        ErrorActionStep = Actions.Log;
                        if (ErrorHandler == null || (ErrorActionStep = ErrorHandler(ei, ErrorActionStep)) != 0) {
                            MTErrorObj eos = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, ErrorActionStep, exception: ei, code: LogText);
                            AddError(eos);
                        }
                    } catch (System.InvalidOperationException ei) {
                        ErrorActionStep = ErrorAction;
                        if (ErrorActionStep == Actions.None) ErrorActionStep = Actions.None | Actions.Log;
                        if (ErrorHandler == null || (ErrorActionStep = ErrorHandler(ei, ErrorActionStep)) != 0) {
                            MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorActionStep, details: MiscUtil.StackTrace, exception: ei, code: LogText);
                            AddError(e);
                        }

                    } catch (Exception ei) {
                        ErrorActionStep = Actions.None | Actions.Log;
                        if (ErrorHandler == null || (ErrorActionStep = ErrorHandler(ei, ErrorActionStep)) != 0) {
                            MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, ErrorActionStep, exception: ei, code: LogText);
                            AddError(e);
                        }
                    } finally {
                        // Better to trigger once for all previuos messages but some could not be lost cause the previous from itcall may not have been ended.
                        if (delayedRestartCount != 0) {
                            long currentCount = 0;
                            // With a restart delay the wait moves to a background task so the UI
                            // thread is never blocked by Sleep.
                            if (RestartDelay > 0 && !CancelToken.IsCancellationRequested) {
                                System.Threading.Tasks.Task.Factory.StartNew(() => {
                                    bool waitToCheck = CancelToken.IsCancellationRequested;
                                    bool cancelled = false;
                                    if (delayedRestartCount > 0 && !waitToCheck) { Sleep(0); cancelled = true; waitToCheck = waitToCheck || CancelToken.IsCancellationRequested; }
                                    if ((currentCount = Interlocked.Exchange(ref delayedRestartCount, 0)) > 1 && !waitToCheck) {
                                        if (!cancelled) { Sleep(0);  waitToCheck = waitToCheck || CancelToken.IsCancellationRequested; }
                                        if (!waitToCheck ) {
                                            if (MTLogging.Level(10) && !String.IsNullOrWhiteSpace(RestartLogText)) Trace.WriteLine(String.Format("MTDelayedAction.ActionDelayedRestartUI. RESTART {0} : delayedRestartCount={1}", RestartLogText, currentCount), "~INF~");
                                            ActionDelayedRestart(code, true);
                                        }
                                    }
                                } , CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default).LogExceptions(LogText);
                            } else if ((currentCount = Interlocked.Exchange(ref delayedRestartCount, 0)) > 1 && !CancelToken.IsCancellationRequested ) {
                                if (MTLogging.Level(10) && !String.IsNullOrWhiteSpace(RestartLogText)) Trace.WriteLine(String.Format("MTDelayedAction.ActionDelayedRestartUI. RESTART {0} : delayedRestartCount={1}", RestartLogText, currentCount), "~INF~");
                                ActionDelayedRestart(code, true);
                            }
                        }
                    }
                }, null);
                return true;
            } catch (InvalidOperationException ei) {
                Actions ErrorActionStep = ErrorAction;
                if (ErrorActionStep == Actions.None) ErrorActionStep = Actions.None | Actions.Log;
                if (ErrorHandler != null && (ErrorActionStep = ErrorHandler(ei, ErrorActionStep)) != 0) {
                    MTErrorObj e = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorActionStep, exception: ei, code: LogText);
                    AddError(e);
                }
            } catch (System.ComponentModel.InvalidAsynchronousStateException ei) {
                Actions ErrorActionStep = ErrorAction;
                if (ErrorActionStep == Actions.None) ErrorActionStep = Actions.None | Actions.Log;
                if (ErrorHandler != null && (ErrorActionStep = ErrorHandler(ei, ErrorActionStep)) != 0) {
                    MTErrorObj eos = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, ErrorActionStep, exception: ei, code: LogText);
                    AddError(eos);
                }
            }
            return false;
        }
        /// <summary>
        /// Only resets the counter. Work already posted or sleeping still runs, but it starts no
        /// further restarts.
        /// </summary>
        public void AbortAllRestarts() {
            Interlocked.Exchange(ref delayedRestartCount, 0);
        }
        /// <summary>
        /// Fire-and-forget: runs code once on a background thread after delay ms, unless token is
        /// cancelled before or after the wait. Exceptions are only logged.
        /// </summary>
        public static void DelayedAction(int delay, Action code, string logText, CancellationToken token = new CancellationToken(), bool longRunning = false) {
            if (code == null) return;
            if (delay > minLongRunningMS) longRunning = true;
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                if (token.IsCancellationRequested ) return;
                Thread.Sleep(delay);
                if (token.IsCancellationRequested) return;
                code();
            }, CancellationToken.None, longRunning ? System.Threading.Tasks.TaskCreationOptions.LongRunning : System.Threading.Tasks.TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Default).LogExceptions(logText);
        }
        /// <summary>
        /// Waits on a background thread, then posts code to the UI context. syncContext wins, and
        /// GetSyncContext is asked only after the wait, so a window created or recreated meanwhile
        /// is still found.
        /// </summary>
        public static void DelayedAction(int delay, Action code,  string logText, SynchronizationContext syncContext, Func<SynchronizationContext> GetSyncContext = null, CancellationToken token = new CancellationToken(), bool longRunning = false) {
            if (code == null || (syncContext == null && GetSyncContext == null) ) { if (MTLogging.Level(10)) Trace.WriteLine("DelayedAction(" + logText + "): ABORTED - code is null or sync Context is null"); return; }
            if (delay > minLongRunningMS) longRunning = true;
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                // dStep records how far the work got, so the finally block can log where it
                // stopped. Early returns for cancellation (below 3) are not logged.
                int dStep = 0;
                try {
                    if (token.IsCancellationRequested) return;
                    dStep = 1;
                    Thread.Sleep(delay);
                    if (token.IsCancellationRequested) return;
                    dStep = 2;
                    if (syncContext == null) {
                        dStep = 3;
                        syncContext = GetSyncContext();
                        if (syncContext == null) return;    // This case should be because the window is destroyed.
                    }
                    dStep = 4;
                    syncContext.Post((a) => {
                        try {
                            // Checked again on the UI thread, because cancellation may come
                            // between posting and running.
                            if (token.IsCancellationRequested) return;
                            code();
                        } catch (System.ComponentModel.InvalidAsynchronousStateException ei) {
                            MTErrorObj errorObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions.Log, exception: ei, code: logText);
                            AddError(errorObj);
                            // Errors/Exceptions must be logged and reported. If something more must be custom done, better use MTTimer class.
                        } catch (Exception ei) {
                            AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, Actions.Log, exception: ei, code: logText );
                        }
                    }, null);
                    dStep = 100;
                } finally {
                    if (dStep != 100 && dStep > 2) {
                        if (MTLogging.Level(10))  {
                            Trace.WriteLine(String.Format("DelayedAction({0}): CODE NOT CALLED {1} {2}", logText, dStep, token.IsCancellationRequested ? "CANCELLED" : ""));
                        }
                    }
                }
            }, CancellationToken.None, longRunning ? System.Threading.Tasks.TaskCreationOptions.LongRunning : System.Threading.Tasks.TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Default).LogExceptions(logText);
        }

    }
}
