/*
 * Keeps option chains per upper-cased symbol in memory, backed by one disk file per symbol named
 * from the URL-encoded symbol and the chain's refresh ticks. RequestOptionChain serves a chain
 * younger than six hours from memory or disk; otherwise it picks a streamer, queues the caller's
 * callback, and sends one fetch per symbol. OnGotOptionChain then reads the chain from memory,
 * trims old expiries and notifies every queued callback for that symbol. A reader-writer lock
 * guards the chain list, and a separate monitor on the callback list guards pending requests.
 */
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR
{
    public class OptionChains
    {
        /// <summary>
        /// Six hours is 6 × 3,600 s × 10,000,000 ticks/s. GetOptionChain, Save and
        /// CleanupExpiredCache all measure staleness against this value.
        /// </summary>
        public const long OPTION_CHAIN_CACHE_AGE = 216000000000L; // 6 hours in Ticks

        /// <summary>
        /// The shared fallback streamer, resolved lazily by StartStreamer; StreamSubID holds the
        /// subscription it returned, so the StreamerID setter can unsubscribe it.
        /// </summary>
        private Streamer.Streamer CurrentStreamer = null;
        private int StreamSubID = 0;
        private string _streamerID = null;

        private string _saveDirectoryPath;

        /// <summary>
        /// The in-memory chains, at most one per symbol when added through AddOptionChain; read or
        /// changed only under _staticlock.
        /// </summary>
        private List<OptionChain> _optionChains = new List<OptionChain>();
        private ReaderWriterLockSlim _staticlock = new ReaderWriterLockSlim();

        public OptionChains()
        {

        }


        /// <summary>
        /// Resolves, subscribes and stores the streamer only on the first call or after the
        /// StreamerID setter clears it. Every call then starts or resumes the streamer by its
        /// status. Returns false when no ID is set or no streamer is found, leaving CurrentStreamer
        /// null so a later call tries again.
        /// </summary>
        private bool StartStreamer()
        {
            if (CurrentStreamer == null)
            {
                if (string.IsNullOrWhiteSpace(StreamerID)) return false;
                string realStreamerID = MTSettings.GetSource(StreamerID, StreamerSymbolSubType.OptionChain);
                // SMART is no site of its own: the chains come from the last (or default) option chain source.
                if (realStreamerID == "SMART") realStreamerID = MTSettings.LastOptChainSourceID;
                CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(realStreamerID, null);
                if (CurrentStreamer == null) return false;
                StreamSubID = CurrentStreamer.Subscribe();
            }
            if (CurrentStreamer.Status == StreamerStatus.NOT_STARTED)
            {
                CurrentStreamer.Start();
            }
            else if (CurrentStreamer.Status == StreamerStatus.STOPPED)
            {
                CurrentStreamer.Resume();
            }
            return true;
        }

        public string SaveDirectoryPath
        {
            get { return _saveDirectoryPath; }
            // Assigning the same value is a no-op. A missing directory is created; an existing one
            // gets a background sweep that deletes every stale cache file in it.
            set
            {
                if (_saveDirectoryPath == value) return;
                _saveDirectoryPath = value;
                if (!Directory.Exists(value))
                {
                    Trace.WriteLine(string.Format("OptionChains.SaveDirectoryPath does not exist. Trying to create: {0}", value));
                    Directory.CreateDirectory(value);
                }
                else
                {
                    CleanupExpiredCache();
                }
            }
        }

        public string StreamerID
        {
            // An unset ID reads as "SMART", which StartStreamer maps to the last option chain
            // source.
            get { return string.IsNullOrWhiteSpace(_streamerID) ? "SMART" : _streamerID; }
            set
            {
                if (_streamerID != value)
                {
                    try
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine(string.Format("OptionChains.StreamerID SET - Changing from {0} to {1}", _streamerID, value));

                        // Changing the ID drops the subscribed streamer, so the next StartStreamer
                        // resolves the new one. If the active streamer already has the requested
                        // ID, it is kept and the return leaves _streamerID as it was.
                        if (CurrentStreamer != null)
                        {
                            if (CurrentStreamer.StreamerID == value) return;
                            CurrentStreamer.Unsubscribe(StreamSubID);
                            StreamSubID = 0;
                            CurrentStreamer = null;
                        }

                        _streamerID = value;
                    }
                    finally
                    {
                    }
                }
            }
        }

        /// <summary>
        /// One pending notification: the handler plus the normalized symbol it waits for. A symbol
        /// can have many entries, one per request.
        /// </summary>
        private class CallbackItem
        {
            public OptionChainNotifyHandler Callback;
            public string Symbol;

            public CallbackItem(OptionChainNotifyHandler _callback, string _symbol)
            {
                Callback = _callback;
                Symbol = _symbol;
            }
        }

        private List<CallbackItem> Callbacks = new List<CallbackItem>();
        /// <summary>
        /// Removes every pending entry for the handler, across all symbols. A fetch already sent
        /// still completes, and its other handlers are still notified.
        /// </summary>
        public void RemoveCallback(OptionChainNotifyHandler callback)
        {
            lock(Callbacks)
            {
                Callbacks.RemoveAll(X => X.Callback == callback);
            }
        }

        /// <summary>
        /// Returns true only when a fetch was sent, or was already pending, through a streamer;
        /// streamerID then holds that streamer's ID. On a cache hit the callback fires at once with
        /// the chain's refresh time, and the method returns false. On a bad symbol or a missing
        /// streamer it returns false and the callback gets DateTime.MinValue.
        /// </summary>
        public bool RequestOptionChain(string _symbol, OptionChainNotifyHandler callback, ref string streamerID, bool BypassCache = false)
        {
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("OptionChains.RequestOptionChain for {0} BypassCache={1}", _symbol, BypassCache));
            if (_symbol != null) _symbol = _symbol.Trim().ToUpper();
            // A symbol that is null, blank after trimming, or longer than 40 characters is
            // rejected before any lookup.
            if (string.IsNullOrWhiteSpace(_symbol) || _symbol.Length > 40)
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("OptionChains.RequestOptionChain for {0} BypassCache={1}: ABORTED - Invalid Symbol", _symbol, BypassCache));
                callback?.Invoke(new OptionChainNotifyEventArgs(_symbol, DateTime.MinValue));
                return false;
            }

            if (!BypassCache)
            {
                // Passing false lets the shift-key bypass in GetOptionChain act here too. A stale
                // chain comes back as null and falls through to a fresh request.
                OptionChain Chain = GetOptionChain(_symbol, false);
                if (Chain != null)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine(string.Format("OptionChains.RequestOptionChain for {0} BypassCache={1}: CACHE HIT: Chain.LastRefreshed={2} StreamerID={3}, UnderlyingPrice={4}", _symbol, BypassCache, Chain.LastRefreshed, Chain.StreamerID, Chain.UnderlyingPrice));
                    callback?.Invoke(new OptionChainNotifyEventArgs(_symbol, Chain.LastRefreshed));
                    streamerID = Chain.StreamerID;
                    return false;
                }
            }

            Streamer.Streamer s = null;
            // Assigning the property can unsubscribe the current shared streamer when the resolved
            // source differs from it.
            StreamerID = MTSettings.GetSource(streamerID, StreamerSymbolSubType.OptionChain);
            if (!string.IsNullOrWhiteSpace(StreamerID) && StreamerID != "SMART")
                s = MTSettings.CurrentApp.StreamSys.GetStreamer(StreamerID, null);
            // A streamer without option chain support is treated as not found, and the code falls back
            // to the shared CurrentStreamer.
            if (s != null && !s.SiteConfig.Supports(StreamerSymbolSubType.OptionChain))
                s = null;
            if (s == null)
            {
                if (StartStreamer())
                {
                    s = CurrentStreamer;
                }
            }
            if (s != null)
            {
                bool FirstRequest;
                lock (Callbacks)
                {
                    // Only the first pending request for a symbol reaches the streamer. Later
                    // callers just join the list and are notified from the same OnGotOptionChain
                    // call.
                    FirstRequest = !Callbacks.Exists(X => X.Symbol == _symbol);
                    Callbacks.Add(new CallbackItem(callback, _symbol));
                }

                if (FirstRequest)
                    s.GetOptionChain(_symbol, OnGotOptionChain);
                else
                {
                    if (MTLogging.Level(10)) Trace.WriteLine("OptionChains.RequestOptionChain for " + _symbol + " skipped - PENDING REQUEST EXISTS");
                }

                streamerID = s.StreamerID;
                return true;
            }
            else
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("OptionChains.RequestOptionChain for {0} BypassCache={1}: ABORTED - Streamer {2} not found", _symbol, BypassCache, streamerID));
                callback?.Invoke(new OptionChainNotifyEventArgs(_symbol, DateTime.MinValue));
                streamerID = null;
            }

            return false;
        }

        /// <summary>
        /// Streamer completion handler. The key carries an "OCHAIN:" prefix before the symbol, and
        /// keys without it are ignored. The chain is read back through GetOptionChain with
        /// isEventNotification true, so the shift-key bypass cannot hide fresh data.
        /// </summary>
        private void OnGotOptionChain(string sender, SubNotifyEventArgs e)
        {
            try
            {
                string Symbol = e.Key;
                if (!Symbol.StartsWith("OCHAIN:")) return;
                Symbol = Symbol.Substring("OCHAIN:".Length);
                OptionChain chain = GetOptionChain(Symbol, true);
                List<CallbackItem> callbacks;
                if (chain != null)
                {
                   // Keeps options expiring after midnight three days before today. Example: at
                   // 15:00 UTC on the 10th the cutoff is 00:00 on the 7th, so an option expiring
                   // on the 7th at 16:00 stays and one expiring on the 6th is dropped.
                   DateTime Cutoff = MTUtil.UtcNowSynced.Date.AddDays(-3);
                   chain.Options = new List<MTSymbolContract>(chain.Options.Where(O => O.ExpireDate > Cutoff));
                }
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("OptionChains.OnGotOptionChain for {0}: Chain.LastRefreshed={1} StreamerID={2}, UnderlyingPrice={3}", Symbol, chain?.LastRefreshed, chain?.StreamerID, chain?.UnderlyingPrice));
                callbacks = null;
                // Pending entries are taken out under the lock and invoked after it is released,
                // so a handler that requests the same symbol again starts a new fetch.
                lock (Callbacks)
                {
                    callbacks = Callbacks.FindAll(X => X.Symbol == Symbol);
                    Callbacks.RemoveAll(X => X.Symbol == Symbol);
                }

                // A chain that is missing or stale is reported as DateTime.MinValue, the same
                // signal the failure paths in RequestOptionChain use.
                DateTime LastRefreshed = chain == null ? DateTime.MinValue : chain.LastRefreshed;
                if (callbacks != null)
                {
                    foreach (CallbackItem item in callbacks)
                    {
                        var handler = item.Callback;
                        handler?.Invoke(new OptionChainNotifyEventArgs(Symbol, LastRefreshed));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with the raw key; callbacks not yet invoked are not
                // called.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "e.Key=" + e.Key);
            }
        }

        /// <summary>
        /// Replaces the chain with the same symbol or appends a new one; null is ignored. Symbols
        /// are compared exactly, while lookups use upper-cased symbols.
        /// </summary>
        public void AddOptionChain(OptionChain _chain)
        {
            if (_chain == null) return;
            _staticlock.EnterWriteLock();
            try
            {
                int i = _optionChains.FindIndex(OC => OC.Symbol == _chain.Symbol);
                if (i >= 0) _optionChains[i] = _chain;
                else _optionChains.Add(_chain);
            }
            finally
            {
                _staticlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Takes the write lock because a lookup can load a chain from disk into the list or evict
        /// a stale one. Evicting also queues deletion of the symbol's cache file. That task's read
        /// lock waits until this write lock is released.
        /// </summary>
        public OptionChain GetOptionChain(string _symbol, bool isEventNotification)
        {
            OptionChain chain = null;
            if (_symbol != null) _symbol = _symbol.Trim().ToUpper();
            _staticlock.EnterWriteLock();
            try
            {
                // In the development environment, holding Shift during a user-driven lookup hides
                // both memory and disk copies, forcing a fresh fetch.
                bool ignoreCache = !isEventNotification && MTSettings.IsDevEnvironment && (Control.ModifierKeys == Keys.Shift);

                chain = _optionChains.FirstOrDefault(OC => OC.Symbol == _symbol);
                if (ignoreCache) chain = null;
                if (chain == null)
                {
                    chain = GetOptionChainCached(_symbol);
                    if (ignoreCache) chain = null;
                    if (chain != null)
                    {
                        chain.ClearExpiredDates();
                        chain.CalcStrikesDates();
                        _optionChains.Add(chain);
                    }
                }

                if (chain != null)
                {
                    // Example: a chain refreshed at 08:00 UTC is served until 14:00 UTC and
                    // evicted on the first lookup after that.
                    if (chain.LastRefreshed.AddTicks(OPTION_CHAIN_CACHE_AGE) < DateTime.UtcNow)
                    {
                       _optionChains.Remove(chain);
                       CleanupExpiredCache(_symbol);
                       chain = null;
                    }
                    else
                       chain.ClearExpiredDates();
                }
            }
            finally
            {
                _staticlock.ExitWriteLock();
            }
            return chain;
        }

        /// <summary>
        /// Loads the first file matching the symbol's pattern; Save leaves at most one per symbol.
        /// No lock is taken here. Any error, including a missing directory or a bad file, is logged
        /// and yields null.
        /// </summary>
        public OptionChain GetOptionChainCached(string _symbol)
        {
            OptionChain R = null;
            try
            {
                string fileSymbol = GetFileNameSymbol(_symbol);
                string pattern = string.Format("{0}-*.{1}", fileSymbol, "OptChain");
                var dir = new DirectoryInfo(SaveDirectoryPath);
                var fileName = dir.EnumerateFiles(pattern, SearchOption.TopDirectoryOnly).Select(file => file.Name).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    R = Serializer.Deserialize<OptionChain>(File.ReadAllText(Path.Combine(SaveDirectoryPath, fileName)));
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex, null);
            }
            return R;
        }

        private string GetFileNameSymbol(string symbol)
        {
            return UrlHelper.UrlEncode(symbol);
        }

        /// <summary>
        /// Writes every chain that is not stale, under a read lock so the list cannot change during
        /// the pass.
        /// </summary>
        public void Save()
        {
            _staticlock.EnterReadLock();
            try
            {
                List<OptionChain> OptionChains = _optionChains.ToList();
                foreach (OptionChain chain in OptionChains)
                {
                    if (chain.LastRefreshed.Ticks + OPTION_CHAIN_CACHE_AGE < MTUtil.UtcNowSynced.Ticks) continue;

                    string fileSymbol = GetFileNameSymbol(chain.Symbol);
                    string fileName = Path.Combine(SaveDirectoryPath, string.Format("{0}-{1}.{2}", fileSymbol, chain.LastRefreshed.Ticks, "OptChain"));
                    // The file name embeds LastRefreshed ticks, so an existing file already holds
                    // this exact refresh.
                    if (File.Exists(fileName)) // already there
                        continue;

                    // Older files for the symbol are deleted before writing, which keeps a single
                    // cache file per symbol. A failed delete is logged and the write still goes
                    // ahead.
                    string pattern = string.Format("{0}-*.{1}", fileSymbol, "OptChain");
                    var dir = new DirectoryInfo(SaveDirectoryPath);
                    var files = dir.EnumerateFiles(pattern, SearchOption.TopDirectoryOnly).Select(file => file.Name).Distinct().ToList();
                    if (files != null)
                    {
                        foreach (string file in files)
                        {
                            try { File.Delete(Path.Combine(SaveDirectoryPath, file)); }
                            catch (Exception ex)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                            }
                        }
                    }
                    string data = Serializer.Serialize(chain);
                    File.WriteAllText(fileName, data);
                }
            }
            finally
            {
                _staticlock.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs on a background task and does nothing during shutdown. With a symbol, it deletes
        /// the first file matching that symbol. Without one, it deletes every file whose embedded
        /// ticks are older than six hours.
        /// </summary>
        private void CleanupExpiredCache(string symbol = null)
        {
            Task.Factory.StartNew(() =>
            {
                if (MTSettings.CurrentApp.InShutdown)
                    return;
                if (MTLogging.Level(10)) Trace.WriteLine("OptionChains CLEANUP Started");
                _staticlock.EnterReadLock();
                try
                {
                    if (string.IsNullOrWhiteSpace(symbol)) symbol = "*"; else symbol = GetFileNameSymbol(symbol);
                    string pattern = string.Format("{0}-*.{1}", symbol, "OptChain");
                    var dir = new DirectoryInfo(SaveDirectoryPath);
                    var files = dir.EnumerateFiles(pattern, SearchOption.TopDirectoryOnly).Select(file => file.Name).Distinct().ToList();
                    if (files != null && files.Count > 0)
                    {
                        if (symbol != "*") File.Delete(Path.Combine(SaveDirectoryPath, files[0]));
                        else
                        {
                            long MinTicks = MTUtil.UtcNowSynced.Ticks - OPTION_CHAIN_CACHE_AGE;

                            foreach (string file in files)
                            {
                                try
                                {
                                    int LastDashPos = file.LastIndexOf('-');
                                    int LastDotPos = file.LastIndexOf('.');
                                    if (LastDashPos <= 0 && LastDotPos <= 0) continue;
                                    // The ticks sit between the last dash and the last dot. For
                                    // "ABC-638000000000000000.OptChain", the dash is at index 3
                                    // and the dot at 22, giving Substring(4, 18). Text that does
                                    // not parse becomes 0, which is older than MinTicks, so that
                                    // file is deleted.
                                    string TicksStr = file.Substring(LastDashPos + 1, LastDotPos - LastDashPos - 1);
                                    long ExpiredTicks = TicksStr.TryParse(0L);
                                    if (ExpiredTicks < MinTicks) File.Delete(Path.Combine(SaveDirectoryPath, file));
                                }
                                catch (Exception ex)
                                {
                                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, null);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    _staticlock.ExitReadLock();
                    if (MTLogging.Level(10)) Trace.WriteLine("OptionChains CLEANUP Finished");
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("OptionChains - Cleanup", false);
        }
    }

    /// <summary>
    /// Notification payload for option chain requests, passed to every OptionChainNotifyHandler
    /// call in this class.
    /// </summary>
    [DebuggerStepThrough]
    public class OptionChainNotifyEventArgs : EventArgs
    {
        public OptionChainNotifyEventArgs(string _symbol, DateTime _lastRefreshed)
        {
            Symbol = _symbol;
            LastRefreshed = _lastRefreshed;
        }

        public string Symbol { get; private set; }

        /// <summary>
        /// Holds a boxed DateTime; DateTime.MinValue means no usable chain was obtained.
        /// </summary>
        public object LastRefreshed { get; private set; }
    }
}
