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
    internal class Logger
    {
        public void closeFile()
        {
        }
        public void logBuffer(string sMsg, TraceEventType eTraceEventType)
        {
        }
        public Logger(LoggerParams oParams2)
        {
        }
        public Logger()
        {
        }
    }
}
