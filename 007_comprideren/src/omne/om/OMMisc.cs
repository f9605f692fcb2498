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
        public static void OMaddNodeInfo(OMNEVerse oVerse, string sDevice, OMNM oNm)
        {
        }
        public static void OMaddToProcGroup(object oThread)
        {
        }
        public static void OMappendVersion(string p0, string OMNECHANNEL_VERSION)
        {
        }
        public static void OMcloseLog()
        {
        }
        public static OMMessage OMcreateDestroyRequest()
        {
            return default(OMMessage);
        }
        public static object OMcreateDeviceInfoRequest(object oVerse, string sDeviceName)
        {
            return default(object);
        }
        public static string OMgetEnv(string p0)
        {
            return default(string);
        }
        public static string OMgetEnv(string sEnvironmentKey, string sVar)
        {
            return default(string);
        }
        public static IList OMgetEnvList()
        {
            return default(IList);
        }
        public static IDictionary OMgetEnvSet()
        {
            return default(IDictionary);
        }
        public static IDictionary OMgetEnvSet(string sKey)
        {
            return default(IDictionary);
        }
        public static string OMgetFmtTime(DateTime oDt, int p1)
        {
            return default(string);
        }
        public static IList OMgetMacAddrList()
        {
            return default(IList);
        }
        public static bool OMisEnvYes(string p0)
        {
            return default(bool);
        }
        public static void OMlog(string p0)
        {
        }
        public static void OMlogNet(OMNM oTmpNm)
        {
        }
        public static void OMpause(int p0)
        {
        }
        public static string OMrightAdjust(string sTmp, int p1)
        {
            return default(string);
        }
        public static void OMsetEnv(string p0, object sLicSrvrAddr)
        {
        }
        public static void OMsetEnv(string sKey, string sVariable, string sValue)
        {
        }
        public static OMLogger OMsetLogger(OMLogger p0)
        {
            return default(OMLogger);
        }
        public static void OMtrace(string p0)
        {
        }
        public static void OMunsetEnv(string sKey, string sVariable)
        {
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
