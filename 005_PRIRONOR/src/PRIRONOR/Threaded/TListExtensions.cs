using System;
using System.Collections.Generic;

namespace PRIRONOR.Threaded
{
    /// <summary>
    /// TList members its callers use in the TDictionary form.
    /// </summary>
    public static class TListExtensions
    {
        /// <summary>
        /// Runs code under the list's lock; the lock is one exclusive lock, so Write changes
        /// nothing.
        /// </summary>
        public static void CallLocked<T>(this TList<T> list, Action code, bool Write)
        {
            list.CallLocked(code);
        }

        /// <summary>
        /// Lets go of the items when the owner is disposed.
        /// </summary>
        public static void Dispose<T>(this TList<T> list)
        {
            list.Clear();
        }
    }
}
