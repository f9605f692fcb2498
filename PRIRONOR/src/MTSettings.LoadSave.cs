/*
 * Loads the user's settings objects and manages the saved layout records for content windows. Load
 * runs once an account key is set: it fetches nine settings objects in parallel, logs any failure
 * as a critical error, then pushes the display formats into MTTradeManager and keeps them in step
 * through the TypeFormatChanged event. The recent-file methods keep per-kind most-recently-used
 * lists inside the local user config, guarded by that config's ConfigLock. The form-state methods
 * read and write StoredWindows under StoredWindowsLock, always storing and handing out deep
 * clones, so callers never hold a live reference to a stored record.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Diagnostics;
using Newtonsoft.Json;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;
using PRIRONOR.RScriptBase;
namespace PRIRONOR
{
    /// <summary>
    /// Provides a centralized location for the application's user configuation, and layout management.
    /// The MTSettings class contians the following Loaders: ROamingUserConfig, LocalUserConfig, AppConfig, KeyboardShortcuts, Portfolios, LayoutConfig, HotKeys, and Alerts
    /// </summary>
    public static partial class MTSettings
    {
        /// <summary>
        /// Forces the Application to load known config objects
        /// </summary>
        public static void Load(IStatusUpdate statusUpdate = null, string statusMessage = null)
        {
            // The status target is optional; every progress report below is skipped when it is
            // null.
            bool updateStatus = statusUpdate != null;
            int progress = 0;
            // Each of the nine loads adds this amount to the current progress, so a full load
            // advances the status bar by up to 63 (for example, from 10 to 73).
            const int progressInc = 7;
            if (updateStatus)
            {
                // Progress starts from the caller's current value rather than zero, so this step
                // continues a larger startup sequence.
                progress = statusUpdate.Progress;
                statusUpdate.Update(statusMessage, progress);
            }

            // With no account key, nothing is loaded or wired up; the caller still sees the status
            // message, but every settings object stays untouched.
            if (!string.IsNullOrWhiteSpace(AppAccount.AEK)) // can't do this unless we have an AEK
            {
                // The key must be set before the parallel loads start, because the same crypt
                // object is used to decrypt protected settings and later to encrypt layouts in
                // SaveLayout.
                AccountCryptObj.CryptKey = AppAccount.AEK;
                try
                {

                    // Each index reads one settings property only to run its getter, which is what
                    // forces that object to load. The nine reads run concurrently, and their
                    // progress reports can come in any order.
                    Parallel.For(0, 9, x =>
                    {
                        switch (x)
                        {
                            case 0:
                                var f0 = RUserConfig; //ROAMING Config
                                // The progress value is read again at report time, so each report
                                // builds on whatever the other threads have already reported.
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 1:
                                var f1 = LUserConfig; // LOCAL Config
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 2:
                                var f2 = AppConfig;  // APP Config
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 3:
                                var f3 = LayoutConfig;
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 4:
                                var f4 = MTPortfolios;
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 5:
                                var f5 = SDRAW;
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 6:
                                var f6 = Alerts;
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 7:
                                var f7 = KeyboardShortcuts;
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                            case 8:
                                var f8 = Hotkeys;
                                if (updateStatus) statusUpdate.Update(statusMessage, statusUpdate.Progress+progressInc);
                                break;
                        }
                    });
                }
                catch (AggregateException e)
                {
                    // Parallel.For wraps exceptions thrown inside its body in an
                    // AggregateException; the error is unwrapped before logging so the log records
                    // the underlying failure.
                    var ex = e.Unwrap();
                    // Load failures are logged as critical but not rethrown, so the method goes on
                    // to wire the format event even when some settings did not load.
                    var newErrObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, ex);
                    MTError.AddError(newErrObj);
                }
                catch (Exception ex)
                {
                    var newErrObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.None, null, null, ex);
                    MTError.AddError(newErrObj);
                }

                // Removing the handler first is a no-op when it is not attached, and it keeps
                // repeated Load calls from subscribing the same handler more than once.
                TypeFormatChanged -= MTSettings_TypeFormatChanged;
                TypeFormatChanged += MTSettings_TypeFormatChanged; 
                // Applies the formats once now; after this, the handler reapplies them on every
                // TypeFormatChanged notification.
                UpdateTradeManagerFormats();

                // Only when both the bypass and its clear-accounts option are set are the
                // sensitive entries in the roaming config cleared, after the load has filled them
                // in.
                if (IsAEKBypass && AEKBypassClearAccounts)
                {
                    RUserConfig.ClearSensitive();
                }
                
                MTRibbonForm.AppVisualStyle = VisualStyle;
            }
        }

        /// <summary>
        /// Ignores the event arguments and reapplies every format, so a change to any one format
        /// property refreshes them all.
        /// </summary>
        private static void MTSettings_TypeFormatChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateTradeManagerFormats();
        }


        /// <summary>
        /// Copies the culture, the price and quantity formats (normal and crypto), the date and
        /// long-time formats, and the display time zone into MTTradeManager's static fields. Trade
        /// display code reads those fields, so the copies go stale until this runs again.
        /// </summary>
        public static void UpdateTradeManagerFormats()
        {
            MTTradeManager.CurrentCulture = AppCulture;
            MTTradeManager.PRICE_FORMAT = PriceFormat;
            MTTradeManager.CRYPTOPRICE_FORMAT = PriceCryptoFormat;
            MTTradeManager.CRYPTOQTY_FORMAT = QuantityCryptoFormat;
            MTTradeManager.QTY_FORMAT = QuantityFormat;
            MTTradeManager.DATE_FORMAT = DateFormat;
            MTTradeManager.LONGTIME_FORMAT = LongTimeFormat;
            MTTradeManager.DISPLAY_TIMEZONE_ID = DisplayTimeZoneID;
        }


        /// <summary>
        /// Drops the cached settings so the next reads of the properties start from nothing, for
        /// example after a user change. The application config is not among the fields reset here.
        /// </summary>
        public static void ClearUserConfig()
        {
            _roamingUserConfig = null;
            // The loaded flag is reset together with the field, so code that checks the flag does
            // not treat the nulled config as loaded.
            RUserConfigLoaded = false;

            _localUserConfig = null;

            _mtPortfolios = null;
            _hotkeys = null;
            _mtShortcuts = null;
            _layoutConfig = null;

            _mtAlerts = null;
            _backfillSymbolLookup = null;
            _userTimeFrames = null;
            _userHolidaySets = null;
            _userChartColorSets = null;
            _sDRAW = null;
            
            // The subscription limits in the shared data are nulled as well, because they belong
            // to the user who is being cleared.
            TORREREN_SharedData.MaxL1Subscriptions = null;
            TORREREN_SharedData.MaxL2Subscriptions = null;
        }



        public static void SaveLayout(string FileName, bool encrypted = false)
        {
            // An encrypted save uses the account crypt object keyed in Load; otherwise a new
            // clear-text crypto object writes the layout unencrypted.
            LayoutConfig.Save(encrypted ? AccountCryptObj : new CryptoCLEAR(), FileName);
        }

        #region ---- RecentFiles Methods ----
        //*************************************
        public static List<RecentFileItem> GetRecentFiles(RecentFileType fileType)
        {
            // Recent-file methods that add or remove list entries take the write lock; the others
            // take the read lock.
            LUserConfig.ConfigLock.EnterReadLock();
            try
            {
                // The list is chosen by file kind; see _getRecentFile for how each kind maps to a
                // list.
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                // Pinned items sort first because true sorts above false in descending order, then
                // the most recently used. ToList copies the result while the lock is held, so the
                // caller can enumerate it after the lock is released.
                return recentFiles.OrderByDescending(recent => recent.Pinned)
                           .ThenByDescending(recent => recent.LastUsed).ToList();
            }
            finally
            {
                LUserConfig.ConfigLock.ExitReadLock();
            }
        }


        //*************************************
        public static void RecentFilePin(RecentFileType fileType, string NodeID, bool newValue)
        {
            // A blank ID returns at once, before any lock is taken.
            if (string.IsNullOrWhiteSpace(NodeID)) return;
            LUserConfig.ConfigLock.EnterReadLock();
            try
            {
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                // Items are matched by NodeID with ordinal string equality.
                RecentFileItem rfRec = recentFiles.FirstOrDefault(L => L.NodeID == NodeID);
                // An unknown ID is ignored silently; the finally block still releases the lock.
                if (rfRec == null) return;
                rfRec.Pinned = newValue;
            }
            finally
            {
                LUserConfig.ConfigLock.ExitReadLock();
            }
        }


        //*************************************
        public static void RecentFileUpdateLastUsed(RecentFileType fileType, string NodeID)
        {
            // Same lookup as RecentFilePin, but this refreshes the item's LastUsed stamp, which
            // moves it up in GetRecentFiles order and protects it from eviction in RecentFileAdd.
            if (string.IsNullOrWhiteSpace(NodeID)) return;
            LUserConfig.ConfigLock.EnterReadLock();
            try
            {
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                RecentFileItem rfRec = recentFiles.FirstOrDefault(L => L.NodeID == NodeID);
                if (rfRec == null) return; 
                rfRec.UpdateLastUsed();
            }
            finally
            {
                LUserConfig.ConfigLock.ExitReadLock();
            }
        }

        
        //*************************************
        public static void RecentFileUpdateLastUsedFile(RecentFileType fileType, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return;
            LUserConfig.ConfigLock.EnterReadLock();
            try
            {
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                // Matches by path, ignoring case, so a path that differs only in letter case
                // refreshes the same entry.
                RecentFileItem rfRec = recentFiles.FirstOrDefault(L => L.FilePath.Equals(filePath, StringComparison.InvariantCultureIgnoreCase));
                if (rfRec == null) return;
                rfRec.UpdateLastUsed();
            }
            finally
            {
                LUserConfig.ConfigLock.ExitReadLock();
            }
        }


        //*************************************
        public static void RecentFileAdd(RecentFileType fileType, string newFilePath)
        {
            // A blank path adds nothing.
            if (string.IsNullOrWhiteSpace(newFilePath)) return;
            LUserConfig.ConfigLock.EnterWriteLock();
            try
            { 
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                RecentFileItem rfRec =
                    recentFiles.FirstOrDefault(L => L.FilePath.Equals(newFilePath, StringComparison.InvariantCultureIgnoreCase));
                if (rfRec == null)
                {
                    // The new item is added first and the list is trimmed after, so the list can
                    // briefly hold one more than MaxRecentFiles.
                    recentFiles.Add(new RecentFileItem(newFilePath));
                    // This starting value is overwritten before it is compared, because the loop
                    // body assigns the count first.
                    int currCount = 9999;
                    // Evicts the least recently used unpinned item until the list fits. Example:
                    // with MaxRecentFiles 5 and five items, adding a sixth removes the oldest
                    // unpinned one and leaves five.
                    while (MaxRecentFiles < recentFiles.Count)
                    {
                        currCount = recentFiles.Count;
                        RecentFileItem oldestRec = recentFiles.Where(recent => !recent.Pinned).OrderBy(recent => recent.LastUsed)
                            .FirstOrDefault();
                        // When every item is pinned, nothing can be evicted and the list stays
                        // over the limit; for example, six pinned items with a limit of 5 stay at
                        // six.
                        if (oldestRec == null)
                            break;
                        recentFiles.Remove(oldestRec);
                        // Stops the loop if a removal did not shrink the list, so it cannot spin
                        // forever.
                        if (currCount == recentFiles.Count)
                            break;
                    }
                }
                else
                {
                    rfRec.UpdateLastUsed();
                }
            }
            finally 
            {
                LUserConfig.ConfigLock.ExitWriteLock();
            }
        }

        
        //*************************************
        public static void RecentFileDelete(RecentFileType fileType, string NodeID)
        {
            if (string.IsNullOrWhiteSpace(NodeID)) return;
            LUserConfig.ConfigLock.EnterWriteLock();
            try
            {
                // Deletion is by NodeID and takes the write lock because it changes the list
                // itself.
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                RecentFileItem rfRec = recentFiles.FirstOrDefault(L => L.NodeID == NodeID);
                if (rfRec == null) return;
                recentFiles.Remove(rfRec);
            }
            finally 
            {
                LUserConfig.ConfigLock.ExitWriteLock();
            }
        }

        
        public static void RecentFileDeleteByFilename(RecentFileType fileType, string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) return;
            LUserConfig.ConfigLock.EnterWriteLock();
            try
            {
                MTConfigList<RecentFileItem> recentFiles = _getRecentFile(fileType);
                // This path match uses == and so is case-sensitive, unlike the matching in
                // RecentFileAdd and RecentFileUpdateLastUsedFile.
                RecentFileItem rfRec = recentFiles.FirstOrDefault(L => L.FilePath == filename);
                if (rfRec == null) return;
                recentFiles.Remove(rfRec);
            }
            finally
            {
                LUserConfig.ConfigLock.ExitWriteLock();
            }
        }

        
        /// <summary>
        /// Maps each file kind to its list in the local user config. A kind that is not listed here
        /// gets null, which callers then dereference.
        /// </summary>
        private static MTConfigList<RecentFileItem> _getRecentFile(RecentFileType fileType)
        {
            switch (fileType)
            {
                case RecentFileType.Layout:
                    return LUserConfig.RecentLayouts;
                case RecentFileType.IntradayChartTemplate:
                    return LUserConfig.RecentIntradayChartTemplates;
                case RecentFileType.HistChartTemplate:
                    return LUserConfig.RecentHistoricalChartTemplates;
                case RecentFileType.ColLayout:
                    return LUserConfig.RecentColLayouts;
                case RecentFileType.OptChainColLayout:
                    return LUserConfig.RecentOptChainColLayouts;
                case RecentFileType.OptRiskLayout:
                    return LUserConfig.RecentOptRiskLayouts;
                case RecentFileType.CryptoArbLayout:
                    return LUserConfig.RecentCryptoArbLayouts;

            }
            return null;
        }

        #endregion ---- RecentFiles Methods ----


        #region ---- Form-State Default Config methods ----
        public static List<MTLayoutBase> GetWindowSettings()
        {
            // Copies the stored values into a new list while the lock is held, so the caller can
            // work with the snapshot outside it.
            StoredWindowsLock.EnterWriteLock();
            try
            {
                return StoredWindows.Values.ToList();
            }
            finally
            {
                StoredWindowsLock.ExitWriteLock();
            }
        }


        public static MTLayoutBase GetWindowSettings(string NodeID)
        {
            // In debug builds a blank ID also triggers an assertion; release builds just return
            // null.
            Debug.Assert(!string.IsNullOrWhiteSpace(NodeID), "GetWindowSettings: Parameter NodeID cannot be null");
            if (string.IsNullOrWhiteSpace(NodeID)) return null;

            // Unlike the default-form methods below, a missing config or window store is treated
            // as an error here and throws, not just returns null.
            if (RUserConfig == null || StoredWindows == null)
            {
                Trace.WriteLine("MTSettings.GetWindowSettings - ERROR: The CONFIG and/or CONFIG.WINDOWS objects are null", "~WRN~");
                if (RUserConfig == null)
                    throw new ArgumentNullException("RUserConfig", "MTSettings.RUserConfig cannot be null") { Source = "MTSettings.GetWindowSettings" };
                throw new ArgumentNullException("MTSettings.RUserConfig.Windows","MTSettings.RUserConfig.Windows cannot be null") { Source = "MTSettings.GetWindowSettings" };
            }
            MTLayoutBase rec = null;
            var lockObj = StoredWindowsLock;
            lockObj.EnterReadLock();
            try
            {
                // No entry is a normal case: a new window ID simply has no saved settings yet, and
                // null is returned.
                if (!StoredWindows.TryGetValue(NodeID, out rec))
                {
                    // fall thru and return rec (null) - We have a (new) windowID, and there is just no config for this form.
                }
            }
            finally
            {
                lockObj.ExitReadLock();
            }

            // The clone is made after the lock is released, so the caller gets its own copy and
            // its edits never reach the stored record.
            rec = rec?.DeepClone();  // get new config record
            return rec;


        }


        public static MTLayoutBase SaveFormSettings(MTContentWindow form)
        {
            // Requires the form to have a stored ID; in release builds a blank ID returns null
            // without saving.
            Debug.Assert(!string.IsNullOrWhiteSpace(form.StoredID), "Form.StoredID cannot be null");
            if (string.IsNullOrWhiteSpace(form.StoredID)) return null;

            if (RUserConfig == null || StoredWindows == null)
            {
                Trace.WriteLine("MTSettings.SaveFormSettings - ERROR: The CONFIG and/or CONFIG.WINDOWS objects are null", "~ERR~");
                if (RUserConfig == null)
                    throw new ArgumentNullException("RUserConfig", "MTSettings.RUserConfig cannot be null") { Source = "MTSettings.SaveFormSettings" };
                throw new ArgumentNullException("MTSettings.RUserConfig.Windows", "MTSettings.RUserConfig.Windows cannot be null") { Source = "MTSettings.SaveFormSettings" };
            }

            // The form's own layout object is never stored; only a clone is stored, so later
            // changes to the live form do not alter the saved record.
            MTLayoutBase layout = form.LayoutParams;
            // Layouts whose symbol text contains "SymbolLink" are not stored, and the uncloned
            // layout is returned instead. A null layout falls through and returns null.
            if (layout != null && (layout.StrSymbol == null || !layout.StrSymbol.Contains("SymbolLink")))
            {
                //Don't save the window if it is a linked window.
                //If it is a linked window, these settings will be stored off of the main chart.
                layout = layout.DeepClone();
                // The stored copy is stamped as just used and unlocked, which puts it first in the
                // LastUsed-ordered searches below.
                layout.UpdateLastUsed();
                layout.IsLocked = false;
                StoredWindowsLock.EnterWriteLock();
                try
                {
                    // Assigning by key adds a new record or replaces an earlier one for the same
                    // ID.
                    StoredWindows[form.StoredID] = layout;
                }
                finally
                {
                    StoredWindowsLock.ExitWriteLock();
                }

            }
            // The caller gets the clone that was stored when saving happened, and otherwise the
            // form's original layout.
            return layout;
        }


        /// <summary>
        /// Same rules as the form overload, but keyed by the given ID. It does not check the ID or
        /// whether the config exists, and it returns nothing.
        /// </summary>
        public static void SaveFormSettings(string windowID, MTLayoutBase layout)
        {
            if (layout != null && (layout.StrSymbol == null || !layout.StrSymbol.Contains("SymbolLink")))
            {
                //Don't save the window if it is a linked window.
                //If it is a linked window, these settings will be stored off of the main chart.
                layout = layout.DeepClone();
                layout.UpdateLastUsed();
                layout.IsLocked = false;
                StoredWindowsLock.EnterWriteLock();
                try
                {
                    StoredWindows[windowID] = layout;
                }
                finally
                {
                    StoredWindowsLock.ExitWriteLock();
                }
            }
        }

        public static bool SaveFormDefault(MTContentWindow form)
        {
            if (form == null) return false;
            MTLayoutBase layout = form.LayoutParams;
            return SaveFormDefault(layout);
        }


        public static bool SaveFormDefault(MTLayoutBase defLayout)
        {
            if (defLayout == null) return false;
            // The default record's key is derived from the layout's type, so each window type has
            // at most one default.
            string defaultID = MTContentWindow.GenerateDefaultStoredID(defLayout.Type);
            Debug.Assert(!string.IsNullOrWhiteSpace(defaultID), "Default StoredID cannot be null");
            if (string.IsNullOrWhiteSpace(defaultID)) return false;

            // Unlike SaveFormSettings, a missing config just returns false and does not throw.
            if (RUserConfig == null || StoredWindows == null) return false;

            // create a copy of the layout, but remove any specific identifying info
            defLayout = defLayout.DeepClone();
            if (defLayout is MTLayoutChart)
            {
                ((MTLayoutChart)defLayout).StripSymbolData();  // remove chartID
                ((MTLayoutChart)defLayout).ShowExtendedHours = ChartExtendedHoursDisplay.NotSet;
            }
            defLayout.StripUniqueData();  // remove matrixRowCol settings which force single instance
            // The record's NodeID is set to its dictionary key, which is what lets
            // ClearFormSettings tell the default apart from other records of the same type.
            defLayout.NodeID = defaultID;  // set the default storedID
            // The link color is cleared so that a window built from the default does not join
            // another window's symbol link group.
            defLayout.SymbolLinkColor = MTLinkColor.None;
            defLayout.UpdateLastUsed();
            defLayout.IsLocked = false;
            StoredWindowsLock.EnterWriteLock();
            try
            {
                StoredWindows[defaultID] = defLayout;
                return true;
            }
            finally
            {
                StoredWindowsLock.ExitWriteLock();
            }
        }

        public static MTLayoutBase GetFormDefault(MTContentWindow form)
        {
            if (form == null) return null;

            // The default key here comes from the form's runtime type, while SaveFormDefault
            // derives it from the layout's Type.
            string defaultID = MTContentWindow.GenerateDefaultStoredID(form.GetType());
            Debug.Assert(!string.IsNullOrWhiteSpace(form.StoredID), "Default StoredID cannot be null");
            if (string.IsNullOrWhiteSpace(defaultID)) return null;

            if (RUserConfig == null || StoredWindows == null) return null;
            MTLayoutBase rec = null;
            StoredWindowsLock.EnterWriteLock();
            try
            {
                // Reads the entry with the indexer rather than TryGetValue, and returns a deep
                // clone so the stored default cannot be changed through the result.
                rec = StoredWindows[defaultID].DeepClone();
            }
            finally
            {
                StoredWindowsLock.ExitWriteLock();
            }
            return rec;  // get new config record

        }

        public static bool HasFormDefault(string defaultID)
        {
            if (string.IsNullOrWhiteSpace(defaultID)) return false;

            if (RUserConfig == null || StoredWindows == null) return false;
            StoredWindowsLock.EnterWriteLock();
            try
            {
                // Only checks that a key exists; it does not load or clone the record.
                return StoredWindows.ContainsKey(defaultID);
            }
            finally
            {
                StoredWindowsLock.ExitWriteLock();
            }
        }

        public static void ClearFormSettings(Type type)
        {
            string defaultID = MTContentWindow.GenerateDefaultStoredID(type);
            // Records are matched by their ClassType string against the type's ToString result.
            string strType = type.ToString();
            StoredWindowsLock.EnterWriteLock();
            try
            {
                // The IDs to delete are collected into a list first, because removing entries
                // while enumerating the store's Values would break the enumeration. The type's
                // default record is kept.
                List<string> delRecords = StoredWindows.Values.Where(layout => strType == layout.ClassType && layout.NodeID != defaultID).Select(layout => layout.NodeID).ToList();
                if (delRecords == null) return;
                foreach (string delRecord in delRecords)
                {
                    StoredWindows.Remove(delRecord);
                }
            }
            finally 
            {
                StoredWindowsLock.ExitWriteLock();
            }
        }

        
        public static IEnumerable<MTLayoutBase> GetAllFormSettings(Type type, string symbol, bool excludeOpen=false)
        {
            IEnumerable<MTLayoutBase> layouts = null;
            // A null symbol becomes empty, so it matches only layouts whose StrSymbol is empty and
            // never those whose StrSymbol is null.
            if (symbol == null)
                symbol = string.Empty;
            if (excludeOpen)
            {
                List<string> openWindows = null;  // we need to be able to exclude any open windows that we will not want to re-open for the list
                // The open windows are looked up before the lock is taken, so the lock is not held
                // while the window manager is queried.
                var openWins = CurrentApp.RWinManager.GetRegWindowAll(type, symbol);
                if (openWins != null && openWins.Count() > 0)
                {
                    // Keeps only the StoredIDs of the open windows; these are compared against
                    // each layout's NodeID below.
                    openWindows = openWins.Select(win => ((MTContentWindow) win.Win).StoredID).ToList();
                }
                else
                {
                    openWindows = new List<string>();
                }
                StoredWindowsLock.EnterReadLock();
                try
                {
                    string strType = type.ToString();  // This LINQ statement fails with SQL-Client type if we use the == "operator" LINQ thinks "=" is a binary operator
                    // The query is run into a list here, while the lock is still held.
                    layouts = StoredWindows.Values.Where(layout => strType == layout.ClassType &&   // Get the right form types
                                                                   symbol == layout.StrSymbol &&    // Same symbol
                                                                   !openWindows.Contains(layout.NodeID)  // Exclude open windows...
                                                        ).OrderByDescending(layout => layout.LastUsed).ToList();  // and sort by descending date
                }
                finally
                {
                    StoredWindowsLock.ExitReadLock();
                }
            }
            else
            {
                StoredWindowsLock.EnterReadLock();
                try
                {
                    string strType = type
                        .ToString(); // This LINQ statement fails with SQL-Client type if we use the == "operator" LINQ thinks "=" is a binary operator
                    // Same filter without excluding open windows. Results are ordered newest
                    // LastUsed first and copied into a list while the lock is held.
                    layouts = StoredWindows.Values.Where(layout => strType == layout.ClassType && // Get the right form types
                                                                   symbol == layout.StrSymbol).OrderByDescending(layout => layout.LastUsed).ToList();
                }
                finally
                {
                    StoredWindowsLock.ExitReadLock();
                }
            }


            return layouts;
        }

        public static IEnumerable<MTLayoutBase> GetAllFormSettingsByAccountKey(Type type, string AccountKey, bool excludeOpen = false)
        {
            IEnumerable<MTLayoutBase> layouts = null;
            // A null account key becomes empty, following the same rule as the symbol in
            // GetAllFormSettings.
            if (AccountKey == null)
                AccountKey = string.Empty;
            if (excludeOpen)
            {
                List<string> openWindows = null;  // we need to be able to exclude any open windows that we will not want to re-open for the list
                var openWins = CurrentApp.RWinManager.GetRegWindowAllByAccountKey(type, AccountKey);
                if (openWins != null && openWins.Count() > 0)
                {
                    openWindows = openWins.Select(win => ((MTContentWindow)win.Win).StoredID).ToList();
                }
                else
                {
                    openWindows = new List<string>();
                }
                StoredWindowsLock.EnterReadLock();
                try
                {
                    string strType = type.ToString();  // This LINQ statement fails with SQL-Client type if we use the == "operator" LINQ thinks "=" is a binary operator
                    // Only trade layouts carry an account key, so the type test comes first and
                    // keeps the cast on the next condition from running on other layouts.
                    layouts = StoredWindows.Values.Where(layout => layout is MTLayoutTradeBase &&  // Trade layout type
                                                                   strType == layout.ClassType &&   // Get the right form types
                                                                   AccountKey == (layout as MTLayoutTradeBase).AccountKey &&    // Same account
                                                                   !openWindows.Contains(layout.NodeID)  // Exclude open windows...
                                                        ).OrderByDescending(layout => layout.LastUsed).ToList();  // and sort by descending date
                }
                finally
                {
                    StoredWindowsLock.ExitReadLock();
                }
            }
            else
            {
                StoredWindowsLock.EnterReadLock();
                try
                {
                    string strType = type
                        .ToString(); // This LINQ statement fails with SQL-Client type if we use the == "operator" LINQ thinks "=" is a binary operator
                    layouts = StoredWindows.Values.Where(layout => layout is MTLayoutTradeBase &&  // Trade layout type
                                                                   strType == layout.ClassType && // Get the right form types
                                                                   AccountKey == (layout as MTLayoutTradeBase).AccountKey).OrderByDescending(layout => layout.LastUsed).ToList();
                }
                finally
                {
                    StoredWindowsLock.ExitReadLock();
                }
            }


            return layouts;
        }


        /// <summary>
        /// Returns the ID of the most recently used stored layout for this type and symbol that no
        /// open window is using; otherwise it returns a newly generated ID.
        /// </summary>
        public static string GetNextAvailableFormSettings(Type type, string symbol)
        {
            List<string> openWindows;
            string windowID = null;
            if (symbol == null)
                symbol = string.Empty;
            var openWins = CurrentApp.RWinManager.GetRegWindowAll(type, symbol);
            if (openWins != null && openWins.Count() > 0)
            {
                openWindows = openWins.Select(win => ((MTContentWindow)win.Win).StoredID).ToList();
            }
            else
            {
                openWindows = new List<string>();
            }
            StoredWindowsLock.EnterReadLock();
            try
            {
                string strType = type.ToString();  // This LINQ statement fails with SQL-Client type if we use the == "operator" LINQ thinks "=" is a binary operator
                // This query is lazy; it only runs when FirstOrDefault is called, which happens
                // while the read lock is still held.
                var layouts = StoredWindows.Values.Where(layout => strType == layout.ClassType &&   // Get the right form types
                                                                   symbol == layout.StrSymbol &&    // Same symbol
                                                                   !openWindows.Contains(layout.NodeID)  // Exclude open windows...
                                                        ).OrderByDescending(layout => layout.LastUsed)
                                                        .Select(layout => layout.NodeID);  // and sort by descending date
                // Example: if two "AAPL" chart records are stored and one is open, the other's
                // NodeID is returned; if both are open, this yields null and a new ID is made.
                windowID = layouts.FirstOrDefault();
            }
            finally
            {
                StoredWindowsLock.ExitReadLock();
            }
            if (string.IsNullOrWhiteSpace(windowID))
            {
                // generate a new instance
                int inst = CurrentApp.RWinManager.GetRegWindowsNextInstance(type, symbol);
                windowID = MTContentWindow.GenerateStoredID(type, symbol, inst);
            }
            return windowID;
        }
        #endregion ---- Form-State Default Config methods ----

    }
}
