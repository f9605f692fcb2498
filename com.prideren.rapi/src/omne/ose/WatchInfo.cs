/*
 * Holds the data types behind stream-engine watches and requests. RqInfo names a request and the
 * field ids it fills. SubscriptionTable keeps key criteria, each with a one-owner list, and
 * returns the owner lists of the criteria an NM matches. WatchInfo carries a watch's type, id,
 * criteria, image request and callback, and builds the "updates" NMs that register its criteria.
 * OmneStreamEngine adds each criterion to both a watch's PRO_oCriteria and its table, and removes
 * a watch from the table by owner.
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

namespace com.prideren.omne.ose
{
    internal class FilterInfo : OMPrimal
    {
        protected internal IList PRO_oWatchList;
    }

    internal class RegInfo : OMPrimal
    {
    }

    internal class RqInfo : OMPrimal
    {
        /// <summary>Field ids the library itself uses in requests and replies.</summary>
        protected internal static readonly int[] PRO_aiRsvd = { 0, 32764, 32765, 32766, 32767 };
        /// <summary>
        /// The reserved range runs from 32000 through 32767, both ends included.
        /// </summary>
        public const int MNM_RSVD_MIN = 32000;
        public const int MNM_RSVD_MAX = 32767;
        protected internal int[] PRO_aiFields;
        protected internal string PRO_sRq;
        public RqInfo(int[] aiFields, string sRq)
        {
            PRO_aiFields = aiFields;
            PRO_sRq = sRq;
        }
        public RqInfo()
        {
        }
        public void OMdump(StringBuilder sBuffer)
        {
            sBuffer.Append("Request : ").Append(PRO_sRq).Append('\n');
            // Fields {10, 20} print as "Fields : 10 20"; a null array prints no fields line.
            if (PRO_aiFields != null)
                sBuffer.Append("Fields : ").Append(string.Join(" ", Array.ConvertAll(PRO_aiFields, f => f.ToString()))).Append('\n');
        }
    }

    /// <summary>
    /// Key criteria and who owns them. A criterion value null matches anything, "" needs the
    /// field present, any other value needs the field equal to it.
    /// </summary>
    internal class SubscriptionTable
    {
        /// <summary>
        /// Each add makes its own entry, so a criterion added twice matches its owner twice; the
        /// engine's dispatch removes such duplicates.
        /// </summary>
        private readonly List<KeyValuePair<OMNM, IList>> PRI_oEntries = new List<KeyValuePair<OMNM, IList>>();

        public void add(OMNM oCriterion, object oOwner)
        {
            lock (PRI_oEntries) PRI_oEntries.Add(new KeyValuePair<OMNM, IList>(oCriterion, new ArrayList { oOwner }));
        }

        public void remove(object oOwner)
        {
            // Removes every entry whose list contains the owner, so all of a watch's criteria go
            // at once.
            lock (PRI_oEntries) PRI_oEntries.RemoveAll(e => e.Value.Contains(oOwner));
        }

        /// <summary>
        /// Only the first value of each criterion field is compared, NM fields the criterion lacks
        /// are ignored, and a criterion with no fields matches every NM. Example: {5 "A", 7 ""}
        /// matches an NM with 5 = "A" and any 7, but not one with 5 = "B" or one without 7.
        /// </summary>
        public static bool matches(OMNM oCriterion, OMNM oNM)
        {
            foreach (int iFld in oCriterion.OMgetFieldIds())
            {
                string sWant = oCriterion.OMgetDataString(iFld, 0);
                if (sWant == null) continue;
                if (oNM.OMgetFieldCount(iFld) == 0) return false;
                if (sWant.Length > 0 && sWant != oNM.OMgetDataString(iFld, 0)) return false;
            }
            return true;
        }

        /// <summary>
        /// For each criterion the NM matches, the list of its owners.
        /// </summary>
        public System.Collections.IList OMmatch(OMNM oNM)
        {
            // A new list is built under the lock, so callers iterate it without holding the lock;
            // the inner lists are the table's own.
            System.Collections.IList oList = new System.Collections.ArrayList();
            lock (PRI_oEntries)
            {
                foreach (KeyValuePair<OMNM, IList> e in PRI_oEntries)
                    if (matches(e.Key, oNM)) oList.Add(e.Value);
            }
            return oList;
        }
    }

    /// <summary>
    /// A watch: key criteria (or a request built on RqInfo), its image request, its callback.
    /// </summary>
    internal class WatchInfo : OMPrimal
    {
        public int getType() { return PRO_iType; }
        /// <summary>
        /// Set from watchType at creation and changed by setPolled. sendWatch, removeWatch and the
        /// finish-open callback decide what to send from it.
        /// </summary>
        protected internal int PRO_iType;
        /// <summary>
        /// Its id stays a key in the engine's pending table for as long as the watch exists.
        /// </summary>
        protected internal OMRequest PRO_oRequest;
        protected internal int PRO_iFindMark;
        protected internal RqInfo PRO_oRqInfo;
        /// <summary>
        /// Sent in 32765 of every updates and cancel_updates NM for this watch.
        /// </summary>
        protected internal string PRO_sId;
        protected internal List<OMNM> PRO_oCriteria = new List<OMNM>();
        protected internal BaseWatchCb PRO_oCb;
        protected internal object PRO_oCtx;
        /// <summary>
        /// Only activated watches are resent on open and receive updates from dispatch.
        /// </summary>
        protected internal bool PRO_bActivated;
        /// <summary>
        /// Tacit watches never send anything, yet still receive updates once activated.
        /// </summary>
        protected internal bool PRO_bTacit;

        /// <summary>
        /// One "updates" NM per criterion: {0 updates, 32765 watch id, key fields}.
        /// </summary>
        public OMMessage buildUpdatesRq()
        {
            OMMessage oMsg = new OMMessage();
            // A watch with no criteria yields an empty message.
            foreach (OMNM oCrit in PRO_oCriteria) oMsg.OMappendMsg(buildUpdatesRq(oCrit));
            return oMsg;
        }
        public OMMessage buildUpdatesRq(OMNM oCrit)
        {
            // Example: watch "md:1" with criterion {5 "A"} gives {0 updates, 32765 md:1, 5 A}; a
            // field with null data is added without data.
            OMNM oNm = new OMNM();
            oNm.OMaddData(0, "updates");
            oNm.OMaddData(32765, PRO_sId);
            foreach (int iFld in oCrit.OMgetFieldIds())
            {
                string s = oCrit.OMgetDataString(iFld, 0);
                if (s == null) oNm.OMaddField(iFld); else oNm.OMaddData(iFld, s);
            }
            return oNm.OMwriteMsg();
        }
        public void dump(StringBuilder sBuffer, bool all)
        {
            sBuffer.Append("Watch ").Append(PRO_sId).Append(PRO_bActivated ? " active" : " inactive").Append('\n');
            // Criteria are dumped only when all is true.
            if (all) foreach (OMNM oCrit in PRO_oCriteria) oCrit.OMdump(sBuffer);
        }
        public RqInfo getRqInfo()
        {
            return PRO_oRqInfo;
        }
        public OMRequest getRqObj()
        {
            return PRO_oRequest;
        }
        public bool isActivated()
        {
            return PRO_bActivated;
        }
        public bool isTacit()
        {
            return PRO_bTacit;
        }
    }
}
