/*
 * Routes the application's log output through one lazily created MTCustTraceListener that it
 * registers with System.Diagnostics.Trace. The first read of Listener builds the listener, turns
 * on Trace.AutoFlush, adds it under a fixed name and removes the listener named "Default". That
 * read can come directly or through any forwarding property, LogRollover subscription or write
 * method. A separate integer level set by SetLogLevel backs the Level checks, and Error also
 * copies each message into the Errors queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Singelton Global class to handle any application operation logging events
    /// </summary>
    public static partial class MTLogging
    {
        public static int BufferQueLogLevel = 20;
        /// <summary>
        /// Guarded by locking on the queue itself, as Error does.
        /// </summary>
        public static Queue<string> Errors = new Queue<string>();

        #region Base part
        static MTCustTraceListener _listener = null;
        const string _listenerName = "MTTraceListener";
        static object _listenerLock = new object();

        /// <summary>
        /// Starts at 0, so Level(n) is false for every n above 0 until SetLogLevel raises it.
        /// </summary>
        static int _LogLevel = 0;

        public const string CAT_Error = "~ERR~";
        public const string CAT_Warning = "~WRN~";
        public const string CAT_Info = "~INF~";
        public static long MaxFileSize
        {
            get { return Listener.MaxFileSize; }
            // Like every forwarding property here, this goes through Listener and so creates the
            // listener if it does not exist yet.
            set { Listener.MaxFileSize = value; }
        }
        public static long CurrentFileSize
        {
            get { return Listener.CurrentFileSize; }
        }
        public static string LogFileName
        {
            get { return Listener.LogFileName; }
            set { Listener.LogFileName = value; }
        }

        public static string LogPrefix
        {
            get { return Listener.LogPrefix; }
            set { Listener.LogPrefix = value; }
        }

        public static bool IncludeDate
        {
            get { return Listener.IncludeDate; }
            set { Listener.IncludeDate = value; }
        }

        /// <summary>
        /// Conditional("DEBUG") drops these calls, argument evaluation included, from callers
        /// compiled without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough()]
        public static void DebugWriteLine(string format, params object[] args)
        {
            Listener.WriteLine(string.Format(format, args)); 
        }

        [Conditional("DEBUG")]
        [DebuggerStepThrough()]
        public static void DebugWriteLine(string value)
        {
            Listener.WriteLine(value);
        }

        [DebuggerStepThrough()]
        public static void WriteLine(string format, params object[] args)
        {
            // A malformed format string throws FormatException before anything is written.
            Listener.WriteLine(string.Format(format, args)); 
        }

        [DebuggerStepThrough()]
        public static void WriteLine(string value)
        {
            Listener.WriteLine(value);
        }

        /// <summary>
        /// As a simple trace error call, but with adding to the queue
        /// </summary>
        /// <param name="value"></param>
        [DebuggerStepThrough()]
        public static void Error(string value)
        {
            Listener.WriteLine(value);

            // The message is written to the listener first and then queued, and the two steps are
            // not done under one lock.
            lock (Errors) { Errors.Enqueue(value); }
        }

        /// <summary>
        /// Copied into the listener only when it is created, so changing it after the first use of
        /// Listener does not reach that listener.
        /// </summary>
        public static bool BackupWithDate { get; set; }

        /// <summary>
        /// Add eventhandler to the Log Rollover callback
        /// </summary>
        public static event LogRolloverEventHandler LogRollover
        {
            add
            {
                lock (_listenerLock)
                {
                    // Subscribing goes through Listener and so creates the listener on demand.
                    Listener.LogRollover += value;
                }
            }
            remove
            {
                lock (_listenerLock)
                {
                    // Unsubscribing before any listener exists has nothing to detach from.
                    if (_listener == null) return;

                    _listener.LogRollover -= value;
                }
            }
        }

        public static MTCustTraceListener Listener
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the listener exists,
                // and the inner test inside _listenerLock stops two threads from each building
                // one.
                if (_listener == null)
                {
                    lock (_listenerLock)
                    {
                        if (_listener == null)
                        {
                            // create a timetracker trace listener
                            _listener = new MTCustTraceListener();
                            _listener.Name = _listenerName;
                            _listener.BackupWithDate = BackupWithDate;


                            // all output to tracelisteners gets flushed w/ every .Write call
                            Trace.AutoFlush = true;

                            // setup the listener that writes to a text file
                            Trace.Listeners.Remove(_listenerName);
                            // Any listener already registered under the same name is removed
                            // first, so Trace does not hold two entries with that name.
                            Trace.Listeners.Add(_listener);

                            // remove the default constructed listener -- IMPORTANT DON'T FORGET
                            Trace.Listeners.Remove("Default"); //  DefaultTraceListener -- There is NO settings available for this!

                            // we want to be thread-safe.  locking is used in two places, but system lock is faster (i think)
                            Trace.UseGlobalLock = false;
                        }
                    }
                }

                return _listener;
            }
        }

        public static string GetClassDiagnostics()
        {
            StringBuilder sb = new StringBuilder(200);

            bool listenerFound = false;
            int count = 0;
            // Stops at the first DefaultTraceListener after printing its LogFileName. The
            // listenerFound line is written only for listeners before it, while the flag is still
            // false.
            foreach (TraceListener tl in Trace.Listeners)
            {
                sb.AppendFormat("Found Listener: index={0} type={1}\n", count, tl);

                if (tl is System.Diagnostics.DefaultTraceListener)
                {
                    sb.AppendFormat("LogFileName={0}\n", (tl as DefaultTraceListener).LogFileName);
                    listenerFound = true;
                    break;
                }

                sb.AppendFormat("listenerFound={0}\n", listenerFound);
                count++;
            }

            return sb.ToString();
        }

        [DebuggerStepThrough()]
        public static bool Level(int MinLevel)
        {
            // True when the current level is at least MinLevel. For example, with level 20,
            // Level(10) is true and Level(30) is false.
            return _LogLevel >= MinLevel;
        }

        [DebuggerStepThrough()]
        public static bool Level(LogLevels MinLevel)
        {
            // LogLevels and LogTypes values are compared through their integer casts on the same
            // scale as SetLogLevel.
            return Level((int)MinLevel);
        }

        [DebuggerStepThrough()]
        public static bool Level(LogTypes MinLevel)
        {
            return Level((int)MinLevel);
        }

        [DebuggerStepThrough()]
        public static void SetLogLevel(int NewLogLevel)
        {
            // Negative levels are ignored and leave the current one unchanged.
            if (NewLogLevel >= 0)
            {
                _LogLevel = NewLogLevel;
            }
        }

        /// <summary>
        /// Return the overall Log Level
        /// </summary>
        public static int LogLevel
        {
            get { return _LogLevel; }
        }


        static Version _appVersion = null;
        public static Version AppVersion
        {
            get
            {
                // A successful parse is cached. If ProductVersion does not parse, null is returned
                // and parsing is tried again on the next read.
                if (_appVersion == null)
                {
                    Version Ver = null;
                    if (Version.TryParse(System.Windows.Forms.Application.ProductVersion, out Ver))
                        _appVersion = Ver;
                }

                return _appVersion;
            }
        }

        #endregion
    }

    /// <summary>
    /// Event Arguments when Log Rollover takes place.
    /// </summary>
    public class LogRolloverEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the file names from before and after a rollover, and they are set only here.
        /// </summary>
        public LogRolloverEventArgs(string oldFileName, string newFileName)
        {
            OldFileName = oldFileName;
            NewFileName = newFileName;
        }

        public string OldFileName { get; private set; }
        public string NewFileName { get; private set; }
    }
}
