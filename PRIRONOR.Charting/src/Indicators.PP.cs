/*
 * Declares two delegate types: one takes a ScanResultRec, the other a long ID with optional
 * arguments.
 */
using System;

using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Charting
{
    public delegate void PBAPITriggerDelegate(ScanResultRec Result);
    public delegate void PBAlertStopDelegate(long PBInstanceID, int? AlertIndex = null, Boolean andDelete = false, Boolean log = false);
}
