using System;
using System.IO;
using System.Diagnostics;

using static System.Math;


namespace PRIRONOR.Util
{

    /// <summary>
    /// A point-in-time log of actions. The Trace class can be used to create a trace listener
    /// and add that listener to a collection of listeners. 
    /// </summary>
    public class MTCustTraceListener : DefaultTraceListener
    {
        /// <summary>
        /// Stored in a static field, so setting it on one listener changes the rollover limit of
        /// every instance.
        /// </summary>
        public long MaxFileSize { get { return _maxFileSize; } set { _maxFileSize = value; } }
        public long CurrentFileSize
        {
            get
            {
                try
                {
                    // When the file is missing or the read fails, the last stored running size is
                    // returned unchanged.
                    if (!string.IsNullOrEmpty(LogFileName) && File.Exists(LogFileName))
                    {
                        var fi = new FileInfo(LogFileName);
                        _currentFileSize = fi.Length;
                    }
                }
                catch (Exception)
                {
                    Trace.Assert(true, "Logging.CurrentFileSize.GET - error");
                }

                return _currentFileSize;
            }
        }

        private string _logPrefix = "PRIRONOR";
        private String _logFileName = null;
        private static long _maxFileSize = 50000000;
        /// <summary>
        /// Static and shared by all instances, while each instance has its own lock, so two
        /// listeners writing at once can corrupt this running size.
        /// </summary>
        private static long _currentFileSize = 0;
        private object logLock = new Object();

        public string LogPrefix { get { return _logPrefix; } set { _logPrefix = value; } }

        public MTCustTraceListener()
        {
            // New listeners start with the time-only format; IncludeDate swaps in the dated one.
            LogEntryFormat = LogEntryFormatNoDate;
        }

        private static readonly string LogEntryFormatWithDate = $"{{0}}: {{1:yy-MM-dd HH:mm:ss.fffff}} {{2:D5}}: {{3}}";
        private static readonly string LogEntryFormatNoDate = $"{{0}}: {{1:HH:mm:ss.fffff}} {{2:D5}}: {{3}}";

        /// <summary>
        /// The path to the log file.
        /// </summary>
        public String LogFileName
        {
            get { return _logFileName; }
            set
            {
                _logFileName = value;
                // The base listener does the actual file writing, so both copies must change
                // together or size tracking and output would disagree.
                base.LogFileName = value;
                if (!string.IsNullOrEmpty(value)) // Resync to sizign and existence of this file.
                {
                    lock (logLock)
                    {
                        if (File.Exists(value))
                        {
                            var fi = new FileInfo(value);
                            _currentFileSize = fi.Length;
                        }
                        else
                        {
                            // Creates a missing directory up front so the first write does not
                            // fail on the path.
                            var dir = Path.GetDirectoryName(value);
                            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            _currentFileSize = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Do we include the date in each log entry?
        /// </summary>
        public bool IncludeDate
        {
            // Compares against the stored format string, so a custom LogEntryFormat reads back as
            // false.
            get { return LogEntryFormat == LogEntryFormatWithDate; }
            set
            {
                if (value) LogEntryFormat = LogEntryFormatWithDate; else LogEntryFormat = LogEntryFormatNoDate;
            }
        } // Could include a sorting prefix with date.file.function.DT

        public string LogEntryFormat { get; set; }
        public event LogRolloverEventHandler LogRollover;

        /// <summary>
        /// Fires the event to notify subscribers of a log file being moved to backup.
        /// </summary>
        /// <param name="oldFileName">Previous path</param>
        /// <param name="newFileName">New backup path.</param>
        private void OnLogRollover(string oldFileName, string newFileName)
        {
            LogRollover?.Invoke(this, new LogRolloverEventArgs(oldFileName, newFileName));
        }


        /// <summary>
        /// Writes message with time stamp and additional optional prefix (overall data info within 
        /// which this line's item occurs).
        /// </summary>
        /// <param name="message">The string to write</param>
        public override void WriteLine(String message)
        {
            lock (logLock)
            {
                // Format arguments: {0} prefix, {1} UTC time, {2} thread id padded to five digits,
                // {3} message.
                string msg = string.Format(LogEntryFormat, LogPrefix, System.DateTime.UtcNow, AppDomain.GetCurrentThreadId(), message);
                base.WriteLine(msg);
                // Estimates file growth as characters plus two for the line break; multibyte
                // characters make the real size larger.
                _currentFileSize += msg.Length + 2;
                // Rollover happens after the line is written, so a file can exceed MaxFileSize by
                // one entry.
                if (_currentFileSize > MaxFileSize)
                {
                    RolloverFile();
                }
            }
        }

        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        public bool BackupWithDate { get; set; }

        /// <summary>
        /// Saves the current log file and creates a new; also, triggers event to notify subscribers and caller.
        /// </summary>
        private void RolloverFile()
        {

            if (!string.IsNullOrEmpty(LogFileName))
            {

                string oldName = null;
                string bakName = null;
                bool fileChanged = false;
                if (File.Exists(LogFileName))
                {
                    bool success = false;
                    // A dated name means only one backup per UTC day; a second rollover on the
                    // same day replaces that day's backup.
                    if (BackupWithDate)
                    {
                        var ext = Path.GetExtension(LogFileName);
                        var name = Path.GetFileNameWithoutExtension(LogFileName);
                        string rollOverLogFilename = Path.Combine(Path.GetDirectoryName(LogFileName), name + System.DateTime.UtcNow.ToString("yyyy-MM-dd") + ext);

                        try
                        {
                            // Friendly/flat.
                            File.Delete(rollOverLogFilename); // Must ensure it's not there before calling Move.
                        }
                        catch { }

                        try
                        {
                            File.Move(LogFileName, rollOverLogFilename);
                            success = true;
                            oldName = LogFileName;
                            bakName = rollOverLogFilename;
                            fileChanged = true;
                        }
                        catch (Exception)
                        {
                            Trace.Assert(true, "Unable to copy the existing Trace Log file to " + rollOverLogFilename);
                        }
                    }
                    // Falls back to the .BAK name when dated backups are off or the dated move
                    // failed.
                    if (!success)
                    {
                        try
                        {
                            File.Delete(LogFileName + ".BAK"); // Must ensure it's not there before calling Move.
                        }
                        catch { }

                        try
                        {
                            File.Move(LogFileName, LogFileName + ".BAK");
                            oldName = LogFileName;
                            bakName = LogFileName + ".BAK";
                            fileChanged = true;
                        }
                        catch (Exception)
                        {
                            Trace.Assert(true, "Unable to copy the existing Trace Log file to *.BAK");
                        }
                    }
                }
                // Reset even when the move failed, so a locked file keeps growing without retrying
                // rollover until another MaxFileSize of writes.
                _currentFileSize = 0;
                // Subscribers are told only after a file was really moved.
                if (fileChanged) OnLogRollover(oldName, bakName);
            }
        }

    }


}
