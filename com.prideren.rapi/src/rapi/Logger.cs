/*
 * Appends timestamped log lines to a file and, when a size limit is set, moves on to numbered
 * files once the current one grows past it. The constructor fixes the path and limit, logBuffer
 * opens the writer lazily and closeFile releases it; both lock the instance, so calls from several
 * threads are serialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.callbacks;
using com.prideren.omne.omnechannel;
using com.prideren.omne.ose;
using com.prideren.rapi;

namespace com.prideren.rapi
{
    /// <summary>
    /// Writes the engine's log lines to its file (a new file once MaxFileSize is passed).
    /// </summary>
    internal class Logger
    {
        private System.IO.StreamWriter PRI_oWriter;
        private string PRI_sPath;
        /// <summary>
        /// Zero or less turns rollover off.
        /// </summary>
        private long PRI_lMaxFileSize;
        private int PRI_iFileNum;
        public void closeFile()
        {
            lock (this)
            {
                if (PRI_oWriter != null)
                    PRI_oWriter.Dispose();
                PRI_oWriter = null;
            }
        }
        public void logBuffer(string sMsg, TraceEventType eTraceEventType)
        {
            lock (this)
            {
                // Only the parameterless constructor leaves this null, which makes every call a
                // no-op.
                if (PRI_sPath == null)
                    return;
                // The size is checked before writing. With a 1000 limit, a file at 990 bytes still
                // takes a 50-byte line, and the next call rolls over.
                if (PRI_oWriter != null && PRI_lMaxFileSize > 0 && PRI_oWriter.BaseStream.Length > PRI_lMaxFileSize)
                {
                    closeFile();
                    PRI_iFileNum++;
                }
                if (PRI_oWriter == null)
                {
                    // Rolled files get .1, .2 and so on after the base name.
                    string sPath = PRI_iFileNum == 0 ? PRI_sPath : PRI_sPath + "." + PRI_iFileNum;
                    PRI_oWriter = new System.IO.StreamWriter(sPath, true);
                    PRI_oWriter.AutoFlush = true;
                }
                PRI_oWriter.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, eTraceEventType,
                                      Thread.CurrentThread.ManagedThreadId, sMsg);
            }
        }
        public Logger(LoggerParams oParams2)
        {
            string sDir = string.IsNullOrEmpty(oParams2.LogFileDir) ? "." : oParams2.LogFileDir;
            System.IO.Directory.CreateDirectory(sDir);
            PRI_sPath = System.IO.Path.Combine(sDir, oParams2.LogBaseFileName);
            PRI_lMaxFileSize = oParams2.MaxFileSize;
        }
        public Logger()
        {
        }
    }
}
