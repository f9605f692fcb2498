using System;
using PRIRONOR.Shared;

namespace PRIRONOR.Util
{
    /// <summary>
    /// The clock every caller reads: MTUtil.GetUtcNowSynced (plain UTC until an implementation is set).
    /// </summary>
    public static class Clock
    {
        public static void ReplaceImplementation(Func<DateTime> utcNow)
        {
            MTUtil._getUtcNowSynced = utcNow;
        }
    }
}
