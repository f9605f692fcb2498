/*
 * Reports updates only when UpdateList is non-null and holds at least one entry, so both a null
 * list and an empty list count as no updates.
 */
using System;
using System.Linq;

namespace PRIRONOR.Util.ServerShared
{
    [Serializable]
    public static class CheckUpdatesRecExt
    {
        public static bool HasUpdates(this CheckUpdatesRec rec)
        {
            if (rec.UpdateList != null && rec.UpdateList.Any()) return true;
            else return false;
        }
    }
}
