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

namespace com.prideren.omne.om
{
    internal class OMConnectionState
    {
        public const int OM_CONNECTED = 2;
        public const int OM_CONNECTING = 3;
        public const int OM_DISCONNECTED = 4;
        public const int OM_TERMINATED = 5;
    }

    internal class OMGlobals
    {
        public const string STR_OMNECHANNEL = "OmneChannel";
    }

    internal class OMLogger
    {
    }

    internal class OMManager
    {
        public const int ALIVE = 2;
    }

    internal class OMMisc
    {
        public static string OMgetHostName() { return System.Environment.MachineName; }
        public static string OMfmtDbl(double d, int iDecimals) { return d.ToString("F" + iDecimals, System.Globalization.CultureInfo.InvariantCulture); }
        public static string OMgetProcCategory() { return System.AppDomain.CurrentDomain.FriendlyName; }
        public static byte[] OMtoBytes(string s) { return s == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(s); }
        public static void OMaddFingerPrint(OMNEVerse oVerse, OMNM oNm)
        {
        }
        /// <summary>
        /// Names the node that answered: its host and the device the request came in on.
        /// </summary>
        public static void OMaddNodeInfo(OMNEVerse oVerse, string sDevice, OMNM oNm)
        {
            oNm.OMaddData(OMNMIds.MNM_VCRQNODEINFO, OMgetHostName());
            oNm.OMaddData(OMNMIds.MNM_IO_DATA, sDevice);
        }
        public static void OMaddToProcGroup(object oThread)
        {
        }
        private static readonly List<string> PRI_oVersions = new List<string>();
        /// <summary>
        /// Records "name version" of a component loaded in this process, once each.
        /// </summary>
        public static void OMappendVersion(string sName, string sVersion)
        {
            lock (PRI_oVersions)
            {
                string s = sName + " " + sVersion;
                if (!PRI_oVersions.Contains(s)) PRI_oVersions.Add(s);
            }
        }
        public static void OMcloseLog()
        {
        }
        /// <summary>
        /// The message asking a device to close itself.
        /// </summary>
        public static OMMessage OMcreateDestroyRequest()
        {
            OMNM oNm = new OMNM();
            oNm.OMaddData(0, "destroy");
            return oNm.OMwriteMsg();
        }
        /// <summary>
        /// The message asking a device to describe itself.
        /// </summary>
        public static object OMcreateDeviceInfoRequest(object oVerse, string sDeviceName)
        {
            OMNM oNm = new OMNM();
            oNm.OMaddData(0, "device_info");
            oNm.OMaddData(OMNMIds.MNM_DEVICE_NAME, sDeviceName);
            return oNm.OMwriteMsg();
        }

        // The named environments (environment key to its variables) and the variables set for
        // the process as a whole.
        private static readonly Dictionary<string, Hashtable> PRI_oEnvs = new Dictionary<string, Hashtable>();

        /// <summary>
        /// A process-wide variable, from the process environment.
        /// </summary>
        public static string OMgetEnv(string sVar)
        {
            return Environment.GetEnvironmentVariable(sVar);
        }
        /// <summary>
        /// A variable of the named environment; one it doesn't set is read from the process
        /// environment.
        /// </summary>
        public static string OMgetEnv(string sEnvironmentKey, string sVar)
        {
            lock (PRI_oEnvs)
            {
                Hashtable oVars;
                if (sEnvironmentKey != null && PRI_oEnvs.TryGetValue(sEnvironmentKey, out oVars) && oVars.ContainsKey(sVar))
                    return (string)oVars[sVar];
            }
            return OMgetEnv(sVar);
        }
        /// <summary>
        /// The keys of the named environments.
        /// </summary>
        public static IList OMgetEnvList()
        {
            lock (PRI_oEnvs) return new ArrayList(PRI_oEnvs.Keys);
        }
        /// <summary>
        /// The process environment.
        /// </summary>
        public static IDictionary OMgetEnvSet()
        {
            return Environment.GetEnvironmentVariables();
        }
        /// <summary>
        /// A copy of the variables of the named environment (empty when unknown).
        /// </summary>
        public static IDictionary OMgetEnvSet(string sKey)
        {
            lock (PRI_oEnvs)
            {
                Hashtable oVars;
                return sKey != null && PRI_oEnvs.TryGetValue(sKey, out oVars) ? new Hashtable(oVars) : new Hashtable();
            }
        }
        /// <summary>
        /// 1 gives the time of day, 3 the date; any other format both.
        /// </summary>
        public static string OMgetFmtTime(DateTime oDt, int iFormat)
        {
            switch (iFormat)
            {
                case 1: return oDt.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                case 3: return oDt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                default: return oDt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// The MAC addresses of the machine's network interfaces, as hex text.
        /// </summary>
        public static IList OMgetMacAddrList()
        {
            ArrayList oList = new ArrayList();
            foreach (System.Net.NetworkInformation.NetworkInterface oNic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                string sMac = oNic.GetPhysicalAddress().ToString();
                if (!string.IsNullOrEmpty(sMac)) oList.Add(sMac);
            }
            return oList;
        }
        /// <summary>
        /// True when the process-wide variable is "yes".
        /// </summary>
        public static bool OMisEnvYes(string sVar)
        {
            return OMgetEnv(sVar) == "yes";
        }
        private static OMLogger PRI_oLogger;
        public static void OMlog(string sMsg)
        {
            Trace.WriteLine(sMsg);
        }
        public static void OMlogNet(OMNM oNm)
        {
            OMlog(oNm.ToString());
        }
        public static void OMpause(int iMillis)
        {
            Thread.Sleep(iMillis);
        }
        /// <summary>
        /// The text padded on the left to the width, so columns of numbers line up.
        /// </summary>
        public static string OMrightAdjust(string sText, int iWidth)
        {
            return (sText ?? string.Empty).PadLeft(iWidth);
        }
        /// <summary>
        /// Sets a process-wide variable.
        /// </summary>
        public static void OMsetEnv(string sVar, object oValue)
        {
            Environment.SetEnvironmentVariable(sVar, oValue == null ? null : oValue.ToString());
        }
        /// <summary>
        /// Sets a variable of the named environment, creating the environment when new.
        /// </summary>
        public static void OMsetEnv(string sKey, string sVariable, string sValue)
        {
            lock (PRI_oEnvs)
            {
                Hashtable oVars;
                if (!PRI_oEnvs.TryGetValue(sKey, out oVars))
                {
                    oVars = new Hashtable();
                    PRI_oEnvs[sKey] = oVars;
                }
                oVars[sVariable] = sValue;
            }
        }
        /// <summary>
        /// Installs the logger and gives back the one it replaces.
        /// </summary>
        public static OMLogger OMsetLogger(OMLogger oLogger)
        {
            OMLogger oOld = PRI_oLogger;
            PRI_oLogger = oLogger;
            return oOld;
        }
        public static void OMtrace(string sMsg)
        {
            Trace.WriteLine(sMsg);
        }
        public static void OMunsetEnv(string sKey, string sVariable)
        {
            lock (PRI_oEnvs)
            {
                Hashtable oVars;
                if (PRI_oEnvs.TryGetValue(sKey, out oVars)) oVars.Remove(sVariable);
            }
        }
        public static void OMunsetTraceFile()
        {
        }
    }

    internal class OMNM2 : OMNM
    {
    }

    internal class OMTags
    {
        public const System.Threading.ThreadPriority CONNECTOR_PRIORITY = System.Threading.ThreadPriority.AboveNormal;
        public const System.Threading.ThreadPriority DEFAULT_PRIORITY = System.Threading.ThreadPriority.Normal;
    }

    internal class Tag
    {
        public const int BUFFER_LOGICAL_MAX_LEN = OMNMIds.MNM_BUFFER_LOGICAL_MAX_LEN;
        public const int DEVICE_NAME = OMNMIds.MNM_DEVICE_NAME;
        public const int GENERIC_PARAMETER = OMNMIds.MNM_GENERIC_PARAMETER;
        public const int OMNECHANNEL_NAME = OMNMIds.MNM_OMNECHANNEL_NAME;
    }
}
