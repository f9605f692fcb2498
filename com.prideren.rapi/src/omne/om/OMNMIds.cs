/*
 * Declares constants only: CommonFids holds four field ids and OMNMIds holds a run of ids from
 * 40001 to 40027. Neither class has state or methods. Code reaches the OMNMIds values either by
 * name or, as OMPrimal and its subclasses do, through inheritance.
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
    /// <summary>
    /// The four ids are unrelated numbers, not a range, so no order or count may be assumed from
    /// them.
    /// </summary>
    internal class CommonFids
    {
        public const int FID_OMNE_EXCHANGE_C_10101 = 10101;
        public const int FID_OMNE_INSTRUMENT_TYPE_S_10116 = 10116;
        public const int FID_OMNE_SYM_S_749 = 749;
        public const int FID_OMNE_TICKER_S_10100 = 10100;
    }

    /// <summary>
    /// Values rise by one from 40001 in the order the names appear, with no gaps, so 40027 is the
    /// highest and there are 27 ids.
    /// </summary>
    internal class OMNMIds
    {
        public const int MNM_BUFFER_LOGICAL_MAX_LEN = 40001;
        public const int MNM_DEVICE_NAME = 40002;
        public const int MNM_ENC_NAME = 40003;
        public const int MNM_FILE_NAME = 40004;
        public const int MNM_GENERIC_PARAMETER = 40005;
        public const int MNM_INDEX_FIELD = 40006;
        public const int MNM_IO_DATA = 40007;
        public const int MNM_OMNECHANNEL_NAME = 40008;
        public const int MNM_OMNESTREAMENGINE_NAME = 40009;
        public const int MNM_PACKAGE = 40010;
        public const int MNM_REPORT_TYPE = 40011;
        public const int MNM_REQ_TRC_KEY = 40012;
        public const int MNM_RESPONSE = 40013;
        public const int MNM_RSVD_MAX = 40014;
        public const int MNM_TEXT = 40015;
        public const int MNM_TM_EXEC_FREQUENCY = 40016;
        public const int MNM_VCACTIVE_LANG = 40017;
        public const int MNM_VCRQFINGERPRINT = 40018;
        public const int MNM_VCRQNODEINFO = 40019;
        public const int MNM_VCRQTIMERESULT = 40020;
        public const int MNM_VCRQTIMESTAMP = 40021;
        public const int MNM_VCSRVRESPONSE = 40022;
        public const int MNM_VCSYSTEM = 40023;
        public const int MNM_VCUSER = 40024;
        public const int MNM_WATCHTYPE_IMAGE = 40025;
        public const int MNM_WATCHTYPE_IMAGE_AND_UPDATES = 40026;
        public const int MNM_WATCHTYPE_UPDATES = 40027;
    }
}
