/*
 * Tracks which windows, each identified by a window type and a request string, are still waiting
 * to open, so repeated requests for the same window can be filtered out. Callers mark pairs
 * pending with Add, filter new requests with Allow, which drops any pair still pending, and call
 * CheckAsync, which polls the window manager on a background task until each window is shown or a
 * deadline passes. The pending list is state shared by these three groups, and CheckAsync removes
 * its requests from it whether they open or time out. A null window type falls back to
 * DefaultWinType.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using PRIRONOR.RegWin;
using PRIRONOR.Threaded;
using System.Threading;
using static System.Drawing.ColorExtensions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PRIRONOR
{
    public class OpenWinCheck
    {
        /// <summary>
        /// DateTime ticks are 100 ns each, so this deadline is added directly to
        /// DateTime.UtcNow.Ticks in CheckAsync.
        /// </summary>
        public long WaitForWinTicks { get; set; } = 30000000;//3 seconds

        /// <summary>
        /// Pending pairs of window type and request string, filled by Add, read by Allow and
        /// cleared by CheckAsync.
        /// </summary>
        private TList<KeyValuePair<Type, string>> _pendingWin = new TList<KeyValuePair<Type, string>>();

        public OpenWinCheck(MTManagedWindow parent)
        {
            this.Parent = parent;
        }

        MTManagedWindow Parent { get; set; }

        /// <summary>
        /// Fallback used by every overload when winType is null.
        /// </summary>
        public Type DefaultWinType { get; set; } //optional default window type param
       
        /// <summary>
        /// Not disposed or closed
        /// shows when first found != null
        /// otherwise waits 3s
        /// </summary>
        public async Task CheckAsync(List<MTSymbol> requests, Type winType = null)
        {
            // Builds a new string list, so removals made by the polling loop do not touch the
            // caller's symbol list.
            var symRequests = requests.Cast<MTSymbol>().Select(symbol=>symbol.Symbol).ToList();
            await CheckAsync(symRequests, winType).LogExceptions("OpenWinCheck.CheckAsync1", false).ConfigureAwait(false);
        }
       
        /// <summary>
        /// Not disposed or closed
        /// show when first found != null
        /// otherwise waits 3s
        /// </summary>
        public async Task CheckAsync(string request, Type winType = null)
        {
            await CheckAsync(new List<string>() { request }, winType).LogExceptions("OpenWinCheck.CheckAsync2", false).ConfigureAwait(false);
        }

        /// <summary>
        /// Not disposed or closed
        /// show when first found != null
        /// otherwise waits 3s
        /// </summary>
        public async Task CheckAsync(List<string> requests, Type winType = null)
        {
            if (winType == null) winType = DefaultWinType;
            // With no type at all, returns before the wait cursor or pending list is touched.
            if (winType == null) return;

            Parent.FormWaitCursor = true;
            var task = Task.Factory.StartNew(() =>
            {
                if (Parent.IsDisposed || Parent.IsClosed) return;

                // Deadline for the whole batch, not for each request.
                var endTicks = DateTime.UtcNow.Ticks + WaitForWinTicks;

                try
                {
                    while (DateTime.UtcNow.Ticks < endTicks && requests.Count > 0)
                    {
                        if (Parent.IsDisposed || Parent.IsClosed) return;
                        // Walks backwards so removing the current entry does not shift entries not
                        // yet visited; this also shrinks the caller's list when a string list is
                        // passed in.
                        for (int i = requests.Count - 1; i >= 0; i--)
                        {
                            var frec = MTManagedWindow.RegWinManager.GetRegWindowExisting(winType, requests[i], null);
                            
                            // A window that is registered but not yet shown counts as not open, so
                            // polling continues for it.
                            if (frec != null && frec.IsShown)
                            {
                                _pendingWin.RemoveAll(X => X.Key == winType && X.Value == requests[i]);
                                requests.Remove(requests[i]);
                               
                            }
                        }
                        // Polls every 80 ms; the loop ends when every request is found or the
                        // deadline passes, so it can run slightly past the deadline by one pass.
                        System.Threading.Thread.Sleep(80);

                    }
                }
                catch (Exception e)
                {
                    var error = new PRIRONOR.Util.MTErrorObj(PRIRONOR.Util.MTErrorObj.ErrorTypes.Error, PRIRONOR.Util.MTErrorObj.Severities.High, PRIRONOR.Util.MTErrorObj.Actions.Log, null, null, exception: e);
                    PRIRONOR.Util.MTError.AddError(error);
                }
                // Also reached after a caught exception, so the cursor is reset either way.
                Parent.FormWaitCursor = false;
                // Requests still left timed out; removing them from the pending list lets Allow
                // accept them again.
                foreach (var item in requests)
                {
                    _pendingWin.RemoveAll(X => X.Key == winType && X.Value == item);
                }
            }).LogExceptions(null, false);

            await task.ConfigureAwait(false);
        }
        
        /// <summary>
        /// Not disposed or closed
        /// show when first found != null
        /// otherwise waits 3s
        /// Use Async version!
        /// </summary>
        public async Task Check(List<MTSymbol> requests, Type winType = null)
        {
            await CheckAsync(requests, winType).LogExceptions("OpenWinCheck.Check", false).ConfigureAwait(false);
        }
       
       
        public void Add(IEnumerable<string> requests, Type winType = null)
        {
            if (requests == null) return;
            if (winType == null) winType = DefaultWinType;
            if (winType == null) return;
            foreach (var item in requests)
            {
               // Pairs are keyed by type, so the same request string can be pending for different
               // window types.
               _pendingWin.AddIfNotExist(new KeyValuePair<Type, string>(winType, item));
            }
        }

        public void Add(List<MTSymbol> requests, Type winType = null)
        {
            if (requests == null) return;
            if (winType == null) winType = DefaultWinType;
            if (winType == null) return;
            foreach (var symbol in requests)
            {
                _pendingWin.AddIfNotExist(new KeyValuePair<Type, string>(winType, symbol.Symbol));
            }
        }

        public void Add(string request, Type winType = null)
        {
            Add(new[] { request }, winType);
        }
        /// <summary>
        /// Returns request, if it is not pending
        /// </summary>
        public List<string> Allow(IEnumerable<string> requests, Type winType = null)
        {
            if (requests == null) return null;
            if (winType == null) winType = DefaultWinType;
            if (winType == null) return null;

            var filtered = requests.Cast<string>().Where(ID => !_pendingWin.Exists(X => X.Key == winType && X.Value == ID));

            return filtered.ToList();
        }

        /// <summary>
        /// Returns request, if it is not pending
        /// </summary>
        public List<MTSymbol> Allow(IEnumerable<MTSymbol> requests, Type winType = null)
        {
            if (requests == null) return null;
            if (winType == null) winType = DefaultWinType;
            // Unlike the string overload, which returns null here, a missing type passes every
            // symbol through unfiltered.
            if (winType == null) return requests.ToList();
            // Example: with (T, "A") pending, symbols "A" and "B" checked against T return only
            // "B".
            var filtered = requests.Cast<MTSymbol>().Where(symbol => !_pendingWin.Exists(X => X.Key == winType && X.Value == symbol.Symbol));

            return filtered.ToList();

        }
        /// <summary>
        /// Returns request, if it is not pending
        /// </summary>
        public string Allow(string request, Type winType = null)
        {
            var sym = Allow(new List<string>() { request }, winType);
            // Null means the request is pending or no window type was available; otherwise the
            // request itself is returned.
            if (sym == null || sym.Count == 0) return null;
            return sym[0];
        }



    }
}
