/*
 * An abstract OMPage subtype whose help and parameter members ignore their arguments: OMsetHelp
 * does nothing, empty returns false, getOptParam and getParam return null, and getParamLong
 * returns zero.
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

namespace com.prideren.omne.omnechannel
{
    internal abstract class OmneChannelPage : OMPage
    {
        public void OMsetHelp(string p0)
        {
        }
        public bool empty(string sNameMntr)
        {
            return default(bool);
        }
        public string getOptParam(OMNM oReadNM, object p1)
        {
            return default(string);
        }
        public string getParam(OMNM oReadNM, object p1)
        {
            return default(string);
        }
        public long getParamLong(OMNM oReadNm, object p1)
        {
            return default(long);
        }
    }
}
