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
    internal class OMNEVerse : OMPrimal
    {
        private readonly System.Collections.Hashtable PRI_oObjects = new System.Collections.Hashtable();
        public System.Collections.IDictionary OMgetObjectStore() { return PRI_oObjects; }
        private readonly System.Collections.ArrayList PRI_oBroadcastDvs = new System.Collections.ArrayList();
        public System.Collections.IList OMgetBroadcastDvList() { return PRI_oBroadcastDvs; }
        public object OMfetchObject(string sName) { return sName == null ? null : PRI_oObjects[sName]; }
        public OMDeviceInfo OMgetDeviceInState(string sDevice, int iState, int iTimeoutSecs, bool bStrict) { return OMgetDeviceInfo(sDevice); }
        public void OMstoreObject(string sName, object oObject) { PRI_oObjects[sName] = oObject; }
        public void OMaddClient(string p0, string sDevice, string sProxyAddr, string p3, string p4, string p5, string sCallback, string p7, string p8, string p9, string p10, string sEnvKey, long BLINK, object p13, int iEncoding)
        {
        }
        public void OMaddQueue(string sQueue, string p1, string p2, string p3, string p4, string p5, object p6)
        {
        }
        public void OMaddSslClient(string p0, string sDevice, string sProxyAddr, object p3, string sCertFile, string sCertName, string p6, string p7, string sCallback, string p9, string p10, object p11, string p12, string sEnvKey, long BLINK, OmneChannel p15, int iEncoding)
        {
        }
        public void OMaddTimer(string sTimer, string p1, long lFreq, string p3, string USER_TIMER_CB, string p5, string p6, object p7)
        {
        }
        public void OMaddToQueue(string sQueue, OMMessage oMsg)
        {
        }
        public void OMcloseClient(string sCurTransport)
        {
        }
        public void OMcloseQueue(string sQueue)
        {
        }
        public void OMcloseTimer(string sHeartBeatTimer)
        {
        }
        public void OMdeleteEvent(UserEvent oEvent)
        {
        }
        public void OMdisableExt(object p0)
        {
        }
        public void OMdisableInput(string sCurTransport)
        {
        }
        public void OMdisableOutput(string sCurTransport)
        {
        }
        public void OMdisableQueue(string sQueue)
        {
        }
        public void OMdisableTimer(string sTimer)
        {
        }
        public void OMdropQueue(string sQueue)
        {
        }
        public void OMenableConnector(string sDeviceName)
        {
        }
        public void OMenableInput(string sDeviceName)
        {
        }
        public void OMenableLogging()
        {
        }
        public void OMenableOutput(string sTransport)
        {
        }
        public void OMenableOutputRecovery(object p0)
        {
        }
        public void OMenableQueue(string sQueue)
        {
        }
        public void OMenableTimer(string sTimer)
        {
        }
        private readonly Dictionary<string, OMEnc> PRI_oEncs = new Dictionary<string, OMEnc>();

        /// <summary>
        /// The encapsulate of that name, made on first use: a page encapsulate when the name
        /// starts with "pages", else a callback one.
        /// </summary>
        public OMEnc OMgetEncRef(string sEncName)
        {
            if (sEncName == null) throw OMErrors.OMcreate(OMErrors.OM_ILLEGALARG, this, "OMgetEncRef");
            lock (PRI_oEncs)
            {
                OMEnc oEnc;
                if (!PRI_oEncs.TryGetValue(sEncName, out oEnc))
                {
                    oEnc = sEncName.StartsWith("pages") ? new OMPageEnc(sEncName) : new OMEnc(sEncName, OMEnc.CALLBACK_TYPE);
                    PRI_oEncs.Add(sEncName, oEnc);
                }
                return oEnc;
            }
        }

        /// <summary>
        /// An existing encapsulate; OM_MAP_NOT_FOUND when there is none of that name.
        /// </summary>
        public OMEnc OMgetEnc(string sEncName)
        {
            lock (PRI_oEncs)
            {
                OMEnc oEnc;
                if (sEncName == null || !PRI_oEncs.TryGetValue(sEncName, out oEnc))
                    throw OMErrors.OMcreate(OMErrors.OM_MAP_NOT_FOUND, this, "OMgetEnc");
                return oEnc;
            }
        }

        public void OMremoveEnc(string sEncName)
        {
            lock (PRI_oEncs)
            {
                if (sEncName == null || !PRI_oEncs.Remove(sEncName))
                    throw OMErrors.OMcreate(OMErrors.OM_MAP_NOT_FOUND, this, "OMremoveEnc");
            }
        }

        public OMEnc OMgetCallbackEnc(string sEnc)
        {
            return OMgetEnc(sEnc);
        }
        public OMDeviceInfo OMgetDeviceInfo(string sDevice)
        {
            return default(OMDeviceInfo);
        }
        public IList OMgetDeviceList()
        {
            return default(IList);
        }
        public OMPageEnc OMgetPageEnc(string sEnc)
        {
            return OMgetEnc(sEnc) as OMPageEnc;
        }
        public OMEnc OMgetPageEncRef(string sEnc)
        {
            return OMgetEncRef(sEnc);
        }
        public string OMgetUniqueName()
        {
            return default(string);
        }
        public void OMinsertEvent(UserEvent oEvent, object oContext, bool bAsync, long lDelay)
        {
        }
        public void OMinsertIntoBroadcastList(object p0)
        {
        }
        public void OMopenClient(string sTransport)
        {
        }
        public void OMopenQueue(string sQueue)
        {
        }
        public void OMopenSslClient(string sTransport)
        {
        }
        public void OMopenTimer(string sTimer)
        {
        }
        public void OMpostNotify(string sTransport)
        {
        }
        public void OMputEncRef(OMEnc p0)
        {
        }
        public void OMqueueMessage(string sDeviceName, object oDestroyMsg)
        {
        }
        public void OMremoveClient(string p0)
        {
        }
        public void OMremoveFromBroadcastList(object p0)
        {
        }
        public void OMremoveObject(string p0)
        {
        }
        public void OMremoveQueue(string sQueue)
        {
        }
        public void OMremoveTimer(string sHeartBeatTimer)
        {
        }
        public void OMsendBroadcastMessage(OMMessage oMsg)
        {
        }
        public void OMsendMessage(string sCurTransport, OMMessage oMsg)
        {
        }
        public void OMsetTimerFreq(string sTimer, long lFreq)
        {
        }
        public void OMsetUniqueName(string sName)
        {
        }
        public void OMshutdown()
        {
        }
        public OMNEVerse(object sAdminName, object sDmnSrvrAddr, object sLocBrokAddr, object sLoggerAddr, object sDomainName, object sLogType, object sLogFile, object sLogDir, object sAdmCnnctPt, object p9, object sCertName, object p11, bool p12, object bAdmOpenCnnctrs, bool bAdmAccept, object bAdmSecure, bool p16)
        {
        }
        public OMNEVerse()
        {
        }
    }
}
