using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows.Forms;
using System.Threading;
using System.IO.Pipes;
using C1.Win.C1Input;
using PRIRONOR.Config;
using C1.Win.C1Command;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Diagnostics.Eventing.Reader;
using C1.Win.C1Ribbon;
using Newtonsoft.Json.Converters;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;
using PRIRONOR.Charting;

namespace PRIRONOR
{
    public static class Program
    {
        public static SynchronizationContext SyncContext
        {
            get { return _syncContext; }
        }

        public static App CurrentApp = new App();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        [HandleProcessCorruptedStateExceptions]    //Allow SEH Exception catch block below
        [SecurityCritical]
        private static void Main()
        {
            UIThreadSyncContext.Install();
            //Run process as single instance for this app.
            bool firstInstance = false;

            //If no named event with this name exists, no instance is running, so own it
            //Interlocked solution takes CPU and memory overhead for multiprocessor machines, so we use a single-instance named event to 
            //determine whether another copy of the application is already running, and if it is, the process to avoid the CPU load.
            MTSettings.SetEXEID();
            // Whoever creates the named event first is the primary instance. Later launches open
            // the same event to signal the primary and then exit.
            CurrentApp.AppEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset, MTSettings.AppEventName, out firstInstance);
            // Where named events are not shared between processes (Mono), the running instance is
            // found by its pipe; the connection also wakes it, as setting the event does.
            if (firstInstance) try { using (var probe = new NamedPipeClientStream($"{MTSettings.ExeID}-MainApp")) { probe.Connect(300); firstInstance = false; } } catch (Exception) { }

            if (firstInstance == false)             //another instance of VALBETOR is already running
            {
                bool setEvent;
                DateTime logStartDT = DateTime.UtcNow;
                Trace.WriteLine($"APP START - EXISTING APP IS RUNNING !!!", "~WRN~");
                MTLogging.MaxFileSize = 20000000;
                MTLogging.LogFileName = MTSettings.LogFileName;

                string testCmd = CurrentApp.CommandLineArgsStr?.Trim();
                if (!string.IsNullOrWhiteSpace(testCmd))
                {
                    //pass files to open or a shutdown request to the running instance
                    string data = null;
                    string logDebugStep = null;
                    try
                    {
                        if (File.Exists(testCmd))
                        {
                            string fileType = Path.GetExtension(testCmd)?.Replace(".", "");
                            List<string> list = new List<string>() { testCmd };
                            // A single existing file path is sent URL-encoded, inside an XML
                            // string-array envelope, with the OPENFILES: prefix.
                            data = $"OPENFILES:<ArrayOfString><string>{UrlHelper.UrlEncode(testCmd, Int32.MaxValue, false)}</string></ArrayOfString>";
                        }
                        else if (testCmd.StartsWith("/SHUTDOWN"))
                        {
                            // Takes the text after " PW=" up to the next space. Without a
                            // password, data stays null and nothing is sent.
                            data = StringExtensions.SubstringBefore(StringExtensions.SubstringAfter(testCmd, " PW=", StringComparison.InvariantCultureIgnoreCase), " ");
                            if (!string.IsNullOrWhiteSpace(data))
                                data = $"SHUTDOWN:PW={data}";
                        }

                        if (data != null)
                        {
                            // The step markers show in the error log how far pipe sending got
                            // before failing.
                            logDebugStep = "111";
                            NamedPipeClientStream pipeClient = new NamedPipeClientStream($"{MTSettings.ExeID}-MainApp");
                            logDebugStep = "222";
                            // Waits up to 5 seconds for the primary instance's pipe server. A
                            // timeout throws, and the catch below logs it.
                            pipeClient.Connect(5000);
                            logDebugStep = "333";
                            if (pipeClient.IsConnected)
                            {
                                logDebugStep = "444";
                                StreamWriter writer = new StreamWriter(pipeClient);
                                logDebugStep = "555";
                                writer.WriteLine(data);
                                logDebugStep = "666";
                                writer.Flush();
                                logDebugStep = "777";
                            }
                            else
                                Trace.WriteLine($"NAMED PIPE NOT CONNECTED. ", "~INF~");
                        }

                    }
                    catch (Exception e)
                    {
                        // The password is masked before the command and data are logged.
                        string logCmd = testCmd.StartsWith("/SHUTDOWN") ? "/SHUTDOWN" : testCmd;
                        string logData = (data != null && data.StartsWith("SHUTDOWN:")) ? "SHUTDOWN:PW=***" : data;
                        Trace.WriteLine($"Named Pipe sending error: {e.Message}", "~WRN~");
                        Trace.WriteLine($"Named Pipe sending error: logStartDT={logStartDT} | logDebugStep={logDebugStep} | testCmd={logCmd} | data={logData}", "~WRN~");
                    }
                }

                //open same event handle and wake-up the running instance
                CurrentApp.AppEventHandle = EventWaitHandle.OpenExisting(MTSettings.AppEventName);
                // The event is signalled even when nothing was sent over the pipe, so the running
                // instance is woken on every later launch.
                setEvent = CurrentApp.AppEventHandle.Set();              //wake main thread in other instance
                Trace.WriteLine($"CurrentApp.AppEventHandle.Set() = {setEvent}");

                // No message loop runs in this process, so returning from Main ends it.
                Application.Exit();
            }
            else  //first instance of application
            {
                //You can optionally use the global mutex to control running a single instance of your application. 
                //If you use a global mutex, ensure that the names do not conflict, and ensure that your application 
                //handles exceptions when it cannot appropriately use the mutex. The AssemblyGuid is only unique per 
                //assembly, not per process.
                System.Threading.Mutex appMtx = null;
                try
                {
                    appMtx = new System.Threading.Mutex(false, "CPTraderMtx");
                    // A zero timeout returns at once; whether ownership was gained is not checked.
                    appMtx.WaitOne(0);
                    Trace.WriteLine($"APP MUTEX CPTraderMtx created");
                }
                catch(Exception e)
                {
                    Trace.WriteLine($"Unable to create APP MUTEX CPTraderMtx: {e.Message}");
                    appMtx = null;
                }

                try
                {
                    Application.EnableVisualStyles();

                    //The SetCompatibleTextRenderingDefault method sets a value that indicates whether controls that perform text 
                    //rendering on the display should use GDI or GDI+ text rendering. The method takes a value of true to set the 
                    //UseCompatibleTextRenderingDefault property to false, or false to set the UseCompatibleTextRenderingDefault property to true.
                    Application.SetCompatibleTextRenderingDefault(false);
                    
                    Application.ApplicationExit += new EventHandler(CurrentApp.Application_Exit);
                    Application.ThreadException += new ThreadExceptionEventHandler(CurrentApp.Application_ThreadException);
                    // Must be set before any form or control is created, or Windows Forms throws.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentApp.CurrentDomain_UnhandledException);
                    AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentApp.CurrentDomain_AssemblyLoad);
                    TaskScheduler.UnobservedTaskException += CurrentApp.TaskScheduler_UnobservedTaskException;
                    SystemEvents.TimeChanged += CurrentApp.SystemEvents_TimeChanged;
                    SystemEvents.PowerModeChanged += CurrentApp.SystemEvents_PowerModeChanged;
                    SystemEvents.SessionEnding += CurrentApp.SystemEvents_SessionEnding;
                    SystemEvents.SessionEnded += CurrentApp.SystemEvents_SessionEnded;
                    SystemEvents.TimeChanged += PRIRONOR.Shared.ScriptPrompt.SystemEvents_TimeChanged; //prompt to create daily empty script

                    // Application.Run runs only when startup reports success; otherwise Main falls
                    // through to the cleanup.
                    if (CurrentApp.Application_Startup())
                    {
                        //In a Windows Forms application, unhandled and unhandled thread exceptions 
                        //appear in the ThreadException event of the Application class. However, 
                        //unhandled exceptions might also occur on non-user interface (non-UI) 
                        //threads. In this case, use the UnhandledException of the AppDomain. _
                        //Note that this event is called for all unhandled exceptions, not just 
                        //exceptions on non-UI threads. However, in a Windows Forms application, 
                        //unhandled exceptions on the UI thread appear in the ThreadException event 
                        //of the Application class rather than in the UnhandledException event of 
                        //the AppDomain. This means that you should handle any exceptions on the UI 
                        //thread in the ThreadException event of the Application class rather than 
                        //in the UnhandledException event of the AppDomain.

                        // Mono hands the quit of a form-less message loop ended on another thread
                        // (the splash's, the global hotkeys') to this first UI thread, so the
                        // loop runs again until the shutdown has begun.
                        do Application.Run(); while (!CurrentApp.InShutdown);
                    }
                }
                finally
                {
                    // Event handlers are detached here because SystemEvents holds static
                    // references to them.
                    if (appMtx != null)
                        appMtx.Close();

                    SystemEvents.TimeChanged -= CurrentApp.SystemEvents_TimeChanged;
                    SystemEvents.PowerModeChanged -= CurrentApp.SystemEvents_PowerModeChanged;
                    SystemEvents.SessionEnding -= CurrentApp.SystemEvents_SessionEnding;
                    SystemEvents.SessionEnded -= CurrentApp.SystemEvents_SessionEnded;
                    SystemEvents.TimeChanged -= PRIRONOR.Shared.ScriptPrompt.SystemEvents_TimeChanged;
                }
                // Application.Exit ends every window thread's message loop on .NET; Mono ends only
                // the caller's, and the windows' own threads would keep the process after the exit.
                if (CurrentApp.InShutdown) Environment.Exit(0);
            }
        }

        internal static SynchronizationContext _syncContext = null;
        //These helpers attempt to give UI thread affinity to calls that don't provide it by default.
        public static void UIPost(Delegate code, object state = null)
        {
            try
            {
                // SyncContext stays null until _syncContext is assigned elsewhere. A Delegate that
                // is not a SendOrPostCallback is wrapped and invoked dynamically.
                SyncContext.Post(code as SendOrPostCallback ?? (s => code.DynamicInvoke(code.Method.GetParameters().Length == 0 ? null : new object[] { s })), state);
            }
            catch (InvalidAsynchronousStateException ex)
            {
                var Actions = (MTErrorObj.Actions.Log | MTErrorObj.Actions.Log);
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    Actions, null, MiscUtil.StackTrace, ex, code.ToString());

                MTError.AddError(err);
            }
        }

        public static void UIPost(SendOrPostCallback code, object state = null)
        {
            try
            {
                SyncContext.Post(code, state);
            }
            catch (InvalidAsynchronousStateException ex)
            {
                var Actions = (MTErrorObj.Actions.Log | MTErrorObj.Actions.Log);
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    Actions, null, MiscUtil.StackTrace, ex, code.ToString());

                MTError.AddError(err);
            }
        }

        public static void UISend(Delegate code, object state = null)
        {
            try
            {
                SyncContext.Send(code as SendOrPostCallback ?? (s => code.DynamicInvoke(code.Method.GetParameters().Length == 0 ? null : new object[] { s })), state);
            }
            catch (InvalidAsynchronousStateException ex)
            {
                var Actions = (MTErrorObj.Actions.Log | MTErrorObj.Actions.Log);
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    Actions, null, MiscUtil.StackTrace, ex, code.ToString());

                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Blocks until the UI thread has run the callback. Returns false only when the target
        /// context is gone.
        /// </summary>
        public static bool UISend(SendOrPostCallback code, object state = null)
        {
            try
            {
                SyncContext.Send(code, state);
                return true;
            }
            catch (InvalidAsynchronousStateException ex)
            {
                var Actions = (MTErrorObj.Actions.Log | MTErrorObj.Actions.Log);
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    Actions, null, MiscUtil.StackTrace, ex, code.ToString());

                MTError.AddError(err);
            }
            finally { }
            return false;
        }

        //Identifies whether the code is executing in a UISend block
        //Used by DDEServer to avoid hanging when invoked by other apps in the UISend context
        public static int inSend = 0;
    }
}
