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
    internal abstract class OMPage : OMPrimal
    {
        public abstract void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang);
        private string PRI_sHelp;
        public void OMsetHelp(string sHelp) { PRI_sHelp = sHelp; }
        public string OMgetHelp() { return PRI_sHelp; }
        protected internal string PRO_sCategory;
        public void appendText(OMMessage oWriteMsg, OMNM oNm, string p2)
        {
        }
        public static bool empty(string s)
        {
            return string.IsNullOrEmpty(s);
        }
        /// <summary>
        /// The first value of the field, or null when the request does not carry it.
        /// </summary>
        public static string getOptParam(OMNM oReadNM, int iField)
        {
            return oReadNM.OMgetDataString(iField, 0);
        }
        /// <summary>
        /// The first value of a required field; error 11 when the request does not carry it.
        /// </summary>
        public static string getParam(OMNM oReadNM, int iField)
        {
            string s = oReadNM.OMgetDataString(iField, 0);
            if (s == null) throw OMErrors.OMcreate(11, null, "getParam");
            return s;
        }
        /// <summary>
        /// A required field as an int; error 6 when it is not a number.
        /// </summary>
        public int getParamInt(OMNM oReadNM, int iField)
        {
            int i;
            if (!int.TryParse(getParam(oReadNM, iField), out i)) throw OMErrors.OMcreate(6, this, "getParamInt");
            return i;
        }
    }

    internal class OMPageEnc : OMEnc
    {
        /// <summary>
        /// An encapsulate of pages.
        /// </summary>
        public OMPageEnc(string sName) : base(sName, OMEnc.PAGE_TYPE) { }
    }
}
