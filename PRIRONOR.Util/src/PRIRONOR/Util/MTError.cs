/*
 * Keeps a process-wide list of error objects behind one lock and tells subscribers through OnError
 * when it changes. AddError stores an entry, logs it when its Action has the Log bit, and
 * remembers the first entry whose Action is exactly ShowIndicator or exactly ShowToUser.
 * RemoveError and ClearAllErrors keep those two cached entries in step with the list. GetErrors
 * returns a filtered copy of the list, while WriteLine only traces a message and never touches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Application Error Object Message Manager Class
    /// This class is used to manager error messages over the application
    /// to attach the error messages to Events.
    /// </summary>
    public static class MTError
    {
        public delegate void OnErrorHandler(MTErrorObj Err);
        public static event OnErrorHandler OnError;
        /// <summary>
        /// Entries are kept in the order added and are read and written only under _LockObject.
        /// </summary>
        private static List<MTErrorObj> _queue = new List<MTErrorObj>();
        private static readonly object _LockObject = new object();
        /// <summary>
        /// This is the earliest queued entry whose Action equals ShowIndicator, or null when none
        /// is queued.
        /// </summary>
        private static MTErrorObj _IndicatorError = null;
        private static MTErrorObj _ShowToUserError = null;


        /// <summary>
        /// Find the First Action of Error in the Error Queue
        /// </summary>
        /// <param name="Act"></param>
        /// <returns></returns>
        private static MTErrorObj _FindActionError(MTErrorObj.Actions Act)
        {
            lock (_LockObject)
            {
                // Returns the earliest match still queued, or null. RemoveError calls it while
                // already holding the lock, and C# locks are re-entrant on the same thread, so
                // this does not block.
                return _queue.FirstOrDefault(E => E.Action == Act);
            }
        }

        /// <summary>
        /// The event fires after the lock is released, so handlers run without it and may see the
        /// list already changed by another thread.
        /// </summary>
        public static void AddError(MTErrorObj Err)
        {
            lock (_LockObject)
            {
                _queue.Add(Err);

                // Do we need to log
                if ((Err.Action & MTErrorObj.Actions.Log) != 0)
                {
                    // The stack trace is included unless the NoStackTrace bit is also set in
                    // Action.
                    Err.LogError((Err.Action & MTErrorObj.Actions.NoStackTrace) == 0);
                }

                // Update Sneaky Actions
                if (_IndicatorError == null && Err.Action == MTErrorObj.Actions.ShowIndicator)
                    _IndicatorError = Err;
                // As with the indicator above, only an exact Action match counts, so ShowToUser
                // combined with Log is not cached, and later matches leave an already cached entry
                // in place.
                if (_ShowToUserError == null && Err.Action == MTErrorObj.Actions.ShowToUser)
                    _ShowToUserError = Err;
            }

            // Throw an action oberver event to trigger "OnChanges"
            if (OnError != null)
                OnError(Err);
        }

        /// <summary>
        /// The defaults give an Info, Low-severity entry whose Action is Log, so a bare call logs
        /// it.
        /// </summary>
        public static void AddError(MTErrorObj.ErrorTypes etype = MTErrorObj.ErrorTypes.Info,
                                    MTErrorObj.Severities sev = MTErrorObj.Severities.Low,
                                    MTErrorObj.Actions act = MTErrorObj.Actions.Log,
                                    string mess = null, string details = null, Exception exception = null, string code = null)
        {
            AddError(new MTErrorObj(etype, sev, act, mess, details, exception, code));
        }

        /// <summary>
        /// Writes to Trace with a category chosen from etype, without queueing or raising OnError.
        /// For code "E1", mess "Disk full" and no details the message is "E1: Disk full", and a
        /// null code makes it start with ": ".
        /// </summary>
        public static void WriteLine(MTErrorObj.ErrorTypes etype = MTErrorObj.ErrorTypes.Info, string mess = null, string details = null, string code = null)
        {
            string WriteType = null;
            switch (etype)
            {
                case MTErrorObj.ErrorTypes.Info:
                    WriteType = MTLogging.CAT_Info;
                    break;
                case MTErrorObj.ErrorTypes.Warning:
                    WriteType = MTLogging.CAT_Warning;
                    break;
                case MTErrorObj.ErrorTypes.Error:
                    WriteType = MTLogging.CAT_Error;
                    break;
                case MTErrorObj.ErrorTypes.None:
                default:
                    // None and any unlisted type get an empty category.
                    WriteType = "";
                    break;
            }

            Trace.WriteLine(String.Format("{0}: {1}{2}", code, mess, details == null ? null : "\n" + details), WriteType);
        }

        /// <summary>
        /// Support for String-based Error calls
        /// </summary>
        /// <param name="mess"></param>
        public static void AddError(string mess)
        {
            AddError(new MTErrorObj(mess));
        }
        /// <summary>
        /// Support for Exception-based-Execption Error calls
        /// </summary>
        /// <param name="ex"></param>
        public static void AddError(Exception ex)
        {
            AddError(new MTErrorObj(ex));
        }

        public static void ClearAllErrors()
        {
            lock (_LockObject)
            {
                _queue.Clear();
                _IndicatorError = null;
                _ShowToUserError = null;

                // Handlers receive null to mean the list was emptied, and here they run while the
                // lock is still held.
                if (OnError != null)
                    OnError(null);
            }
        }

        /// <summary>
        /// Remove an error from the queue
        /// </summary>
        /// <param name="Err"></param>
        /// <returns></returns>
        public static bool RemoveError(MTErrorObj Err)
        {
            lock (_LockObject)
            {
                // Action is read before removal, and a null Err throws here.
                MTErrorObj.Actions Act = Err.Action;
                bool Removed = _queue.Remove(Err);
                
                // If an indicator error, update the results
                if (Act == MTErrorObj.Actions.ShowIndicator)
                {
                    // Recomputed from the list, so the next-oldest ShowIndicator entry, or null,
                    // takes over.
                    _IndicatorError = _FindActionError(MTErrorObj.Actions.ShowIndicator);
                }
                else if (Act == MTErrorObj.Actions.ShowToUser)
                {
                    _ShowToUserError = _FindActionError(MTErrorObj.Actions.ShowToUser);
                }

                return Removed;
            }
        }

        /// <summary>
        /// A sneaky get top indicator error message
        /// </summary>
        public static MTErrorObj TopIndicatorError
        {
            // Read without taking the lock.
            get { return _IndicatorError; }
        }

        /// <summary>
        /// A sneaky get top ShowToUser error message
        /// </summary>
        public static MTErrorObj TopShowToUserError
        {
            get { return _ShowToUserError; }
        }

        public static List<MTErrorObj> GetErrors(MTErrorObj.ErrorTypes etype = MTErrorObj.ErrorTypes.None,
                                                  MTErrorObj.Severities sev = MTErrorObj.Severities.None,
                                                  MTErrorObj.Actions act = MTErrorObj.Actions.None,
                                                  string code=null)
        {
            List<MTErrorObj> Ret = new List<MTErrorObj>();
            lock (_LockObject)
            {
                for (int i = 0; i < _queue.Count; i++)
                {
                    // Each filter is tested with a bitwise AND against the entry, so it matches
                    // any entry sharing at least one bit with it, and None skips that test. The
                    // code must be exactly equal.
                    if ((etype == MTErrorObj.ErrorTypes.None || (etype & _queue[i].ErrType) != 0) &&
                        (sev == MTErrorObj.Severities.None || (sev & _queue[i].Severity) != 0) &&
                        (act == MTErrorObj.Actions.None || (act & _queue[i].Action) != 0) &&
                        (code==null || code.Equals(_queue[i].Code))
                        )
                    {
                        Ret.Add(_queue[i]);
                    }
                }
            }

            // A new list, so callers can enumerate it without the lock, but the entries are the
            // same objects as in the queue.
            return Ret;
        }
    }
}
