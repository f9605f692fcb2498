/*
 * Stores messages as numbered records, read back from the first record onward with OMgetFirstRec
 * and then OMgetNextRec, and reports a store count through its meters. The methods here keep no
 * records: both record getters return null, and so does OMgetMeters. A loop that stops on a null
 * record therefore ends at once.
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

namespace com.prideren.omne.om
{
    internal class OMMsgStore
    {
        public void OMdelete()
        {
        }
        public OMMsgStoreEntry OMgetFirstRec()
        {
            return default(OMMsgStoreEntry);
        }
        public OMMsgStoreMeters OMgetMeters()
        {
            return default(OMMsgStoreMeters);
        }
        public OMMsgStoreEntry OMgetNextRec()
        {
            return default(OMMsgStoreEntry);
        }
        public void OMputRec(long lRecNum, OMByteBuffer p1)
        {
        }
        public void OMreset()
        {
        }
        public OMMsgStore(string p0)
        {
        }
        public OMMsgStore()
        {
        }
    }

    internal class OMMsgStoreMeters
    {
        public long OMgetStores()
        {
            return default(long);
        }
    }
}
