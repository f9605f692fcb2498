/*
 * A file record counts as a site file when CFileName ends in ".site", compared case-sensitively.
 */
using System;

namespace PRIRONOR.Util.ServerShared
{
    public static class FileRecExt
    {
        public static bool IsSite(this FileRec rec)
        {
            return rec.CFileName.EndsWith(".site");
        }
    }
}
