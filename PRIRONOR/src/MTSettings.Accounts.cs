/*
 * Exposes the signed-in user's stored settings held in RUserConfig as static properties and lookup
 * helpers of the MTSettings partial class. The number and date format setters write to RUserConfig
 * and then raise TypeFormatChanged through OnPropertyChangedAsync with the property name, so
 * listeners can reformat. The trading helpers scan the TradeSites logins and their account lists
 * in enumeration order and return the first match. Account-set hashes let a login be recognised
 * from its sorted account IDs. Cached account lists, stored window layouts, indicator and alert
 * defaults and per-window quick-access toolbar settings are also read and written here. These are
 * guarded either by a lock on the collection itself or by the shared RUserConfigLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public static partial class MTSettings
    {
        /// <summary>
        /// Salt bytes passed to each Util.Hash.ComputeHash call in both GetTradingAccountHash
        /// overloads, so hashes built from TradeAccount lists and from KeyVal lists stay
        /// comparable.
        /// </summary>
        private static readonly byte[] AccountHashSaltPlaceholder = new byte[] { 0 };

        /// <summary>
        /// Raised for a change to any of the decimal, date or time format properties, with the
        /// changed property's name as the argument.
        /// </summary>
        public static event PropertyChangedEventHandler TypeFormatChanged;
        public static event PropertyChangedEventHandler VisualStyleChanged;

        [DefaultValue("#,###,###,##0.00")]
        public static string Dec2Format
        {
            get
            {
                return RUserConfig.Dec2Format;
            }
            set
            {
                // The comparison is made against the raw incoming value, before any section after
                // ';' is cut off.
                if (RUserConfig.Dec2Format != value)
                {
                    RUserConfig.Dec2Format = value;
                    // Only the first section of a multi-section format is kept, e.g.
                    // "#,##0.00;(#,##0.00)" is stored as "#,##0.00".
                    if (RUserConfig.Dec2Format.Contains(';'))
                    {
                        RUserConfig.Dec2Format = RUserConfig.Dec2Format.Substring(0, RUserConfig.Dec2Format.IndexOf(';'));
                    }
                    // Raised after the trimmed value is stored, so handlers read the final format.
                    OnPropertyChangedAsync(TypeFormatChanged, "Dec2Format");
                }
            }
        }

        [DefaultValue("#,###,###,##0.000")]
        public static string Dec3Format
        {
            get
            {
                return RUserConfig.Dec3Format;
            }
            set
            {
                if (RUserConfig.Dec3Format != value)
                {
                    RUserConfig.Dec3Format = value;
                    // Same trimming as Dec2Format: "#,##0.000;-0" is stored as "#,##0.000".
                    if (RUserConfig.Dec3Format.Contains(';'))
                    {
                        RUserConfig.Dec3Format = RUserConfig.Dec3Format.Substring(0, RUserConfig.Dec3Format.IndexOf(';'));
                    }
                    OnPropertyChangedAsync(TypeFormatChanged, "Dec3Format");
                }
            }
        }

        [DefaultValue("d")]
        public static string DateFormat
        {
            get
            {
                return RUserConfig.DateFormat;
            }
            set
            {
                if (RUserConfig.DateFormat != value)
                {
                    RUserConfig.DateFormat = value;
                    OnPropertyChangedAsync(TypeFormatChanged, "DateFormat");
                }
            }
        }

        [DefaultValue("g")]
        public static string DateTimeFormat
        {
            get
            {
                return RUserConfig.DateTimeFormat;
            }
            set
            {
                if (RUserConfig.DateTimeFormat != value)
                {
                    RUserConfig.DateTimeFormat = value;
                    OnPropertyChangedAsync(TypeFormatChanged, "DateTimeFormat");
                }
            }
        }

        [DefaultValue("t")]
        public static string ShortTimeFormat
        {
            get
            {
                return RUserConfig.ShortTimeFormat;
            }
            set
            {
                if (RUserConfig.ShortTimeFormat != value)
                {
                    RUserConfig.ShortTimeFormat = value;
                    OnPropertyChangedAsync(TypeFormatChanged, "ShortTimeFormat");
                }
            }
        }

        [DefaultValue("HH:mm:ss")]
        public static string LongTimeFormat
        {
            get
            {
                // Reading the property also copies the stored format into Halts when they differ,
                // so Halts follows the config even when RUserConfig changed without going through
                // this setter.
                if (Halts.LongTimeFormat != RUserConfig.LongTimeFormat) Halts.LongTimeFormat = RUserConfig.LongTimeFormat;
                return RUserConfig.LongTimeFormat;
            }
            set
            {
                if (RUserConfig.LongTimeFormat != value)
                {
                    RUserConfig.LongTimeFormat = value;
                    OnPropertyChangedAsync(TypeFormatChanged, "LongTimeFormat");
                    // Halts is updated after the change event is queued; both end up holding the
                    // new value.
                    Halts.LongTimeFormat = value;
                }
            }
        }

        /// <summary>
        /// Returns list of indicator keys
        /// </summary>
        public static List<string> PinnedIndicators
        {
            get
            {
                return RUserConfig.PinnedIndicators;
            }
        }

        public static List<string> ActiveNewsSources
        {
            get
            {
                return RUserConfig.ActiveNewsSources;
            }
            set
            {
                // A null assignment is ignored, leaving the current list in place.
                if (value == null) return;
                RUserConfig.ActiveNewsSources = value;
            }
        }

        /// <summary>
        /// Day anchors for Anchored VWAP
        /// </summary>
        public static SafeSerializableDictionary<string, DateTime> VWAPHistAnchors
        {
            get
            {
                return RUserConfig.VWAPHistAnchors;
            }
        }

        public static SafeSerializableDictionary<string, ListParVal> IndicatorDefaults
        {
            get
            {
                return RUserConfig.IndicatorDefaults;
            }
        }

        /// <summary>
        /// Save default parameters for an indicator, to be reused anytime that indicator is added going forward
        /// </summary>
        public static void SaveIndicatorDefault(ChartIndicator cIndicator, string customKey = null)
        {
            // The parameter list to store comes from a CIndXML built from the chart indicator; for
            // annotations it may be pruned below before it is saved.
            CIndXML cXML = new CIndXML(cIndicator, false);
            Type intype = cIndicator.Indicator.GetType();
            string key = null;

            // Annotations are keyed by drawing type rather than indicator ID, so all drawings of
            // one type share a single default, e.g. every fibarcs drawing uses the "fibarcs"
            // entry.
            if (intype == typeof(Ind_AnnotationParams))
            {
                key = (cIndicator.Indicator as Ind_AnnotationParams).DrawingType.ToString();
                // For these three Fibonacci drawing types the Color parameter is dropped from the
                // saved list, so a newly added drawing of those types does not pick up a stored
                // color.
                if ((cIndicator.Indicator as Ind_AnnotationParams).DrawingType == DrawType.fibretrace ||
                    (cIndicator.Indicator as Ind_AnnotationParams).DrawingType == DrawType.fibtimezone ||
                    (cIndicator.Indicator as Ind_AnnotationParams).DrawingType == DrawType.fibarcs)
                {
                    cXML.ParamValues.RemoveAll(X => X.ID == (int)KnownID.Color); //These drawing types only - have a default color of ShadingColor 
                }
            }
            else
            {
                key = cIndicator.Indicator.ID;
            }
            // A non-blank customKey replaces the derived key, letting a caller keep a default
            // under a name of its own choosing.
            if (!string.IsNullOrWhiteSpace(customKey)) key = customKey;

            // An existing entry is overwritten in place, otherwise a new one is added, so each key
            // holds at most one parameter list.
            if (IndicatorDefaults.ContainsKey(key))
            {
                IndicatorDefaults[key] = cXML.ParamValues;
            }
            else
            {
                IndicatorDefaults.Add(key, cXML.ParamValues);
            }
        }

        /// <summary>
        /// Save default parameters for an indicator, to be reused anytime that indicator is added going forward
        /// </summary>
        public static void SaveIndicatorDefault(Indicator indicator, string customKey = null)
        {
            // A null indicator saves nothing.
            if (indicator == null) return;
            string key = indicator.ID;
            if (!string.IsNullOrWhiteSpace(customKey)) key = customKey;
            if (IndicatorDefaults.ContainsKey(key))
            {
                // ToList stores a new list, so later adding or removing parameters on the
                // indicator does not change the saved default's list.
                IndicatorDefaults[key] = indicator.ParamValues.ToList();
            }
            else
            {
                IndicatorDefaults.Add(key, indicator.ParamValues.ToList());
            }
        }


        public static List<KeyVal> GetPortfoliosWithSymbol(string symbol)
        {
            // Passing null for excludePortID means no portfolio is skipped by the exclusion test.
            return GetPortfoliosWithSymbol(symbol, null);
        }

        public static MTConfigDictionary<string, PortfolioBase> Portfolios
        {
            get
            {
                return MTPortfolios.Portfolios;
            }
        }

        public static List<string> GetAllPortfolioSymbols()
        {
            List<string> syms = new List<string>();
            // Keys are copied to a list first, then each portfolio is read by key.
            List<string> list = Portfolios.ToListKeys();

            foreach (string key in list)
            {
                List<PortItem> symList = Portfolios[key].GetSymbols(false);
                foreach (PortItem sym in symList)
                {
                    syms.Add(sym.Symbol);
                }
            }
            // A symbol held by several portfolios is returned once; Distinct keeps the order of
            // first occurrence.
            syms = syms.Distinct().ToList();
            return syms;
        }

        public static List<string> GetWindowsWithIndexSymbol(string symbol, DateTime minLastUsed = new DateTime(), bool onlyShown = false)
        {
            List<string> ids = new List<string>();
            // A null or blank symbol returns an empty list without taking the lock.
            if (!string.IsNullOrWhiteSpace(symbol))
            {
                // StoredWindowsLock is the same RUserConfigLock returned by SitesLock, so this
                // read lock also holds off writers of the site settings while the query runs.
                StoredWindowsLock.EnterReadLock();
                try
                {
                    // A layout qualifies when its StrSymbol equals the symbol exactly and
                    // HasBeenUsed(minLastUsed) is true; only the layouts' NodeIDs are returned.
                    ids = StoredWindows.Values.Where(layout => symbol == layout.StrSymbol && layout.HasBeenUsed(minLastUsed)).Select(layout => layout.NodeID).ToList();
                }
                finally
                {
                    // Released in finally so an exception inside the query cannot leave the read
                    // lock held.
                    StoredWindowsLock.ExitReadLock();
                }

            }
            return ids;
        }

        public static string GetPortfolioName(string ID)
        {
            PortfolioBase port;
            // An unknown ID gives an empty string, not null.
            if (Portfolios.TryGetValue(ID, out port)) return port.Name;
            return "";
        }

        public static List<KeyVal> GetPortfoliosWithSymbol(string symbol, string excludePortID)
        {
            List<KeyVal> ids = new List<KeyVal>();
            List<string> list = Portfolios.ToListKeys();

            foreach (string key in list)
            {
                if (key == excludePortID) continue; //Don't loop back to self
                // A portfolio is listed when it holds the symbol or when its own ID equals the
                // symbol, so passing a portfolio ID returns that portfolio itself unless it is the
                // excluded one.
                if (Portfolios[key].HasSymbol(symbol) || key == symbol)
                    ids.Add(new KeyVal(key, Portfolios[key].Name));
            }

            // Each result pairs the portfolio ID (K) with its display name (V).
            return ids;
        }

        /// <summary>
        /// Return all symbols loaded into content windows and portfolios.
        /// </summary>
        public static List<string> GetAllWinSymbols()
        {
            //Create a list of and loaded symbols
            List<RegWindowRec> winRecs = CurrentApp.RWinManager.GetRegWindowsBasedOn(typeof(MTContentWindow));

            List<string> syms = new List<string>();

            foreach (RegWindowRec winRec in winRecs)
            {
                // Index-symbol windows contribute their own Symbol, portfolio windows contribute
                // the index symbols they report, and other content windows add nothing.
                if (winRec.DisplayGroup == (int)DisplayGroups.IndexSymbols)
                    syms.Add(winRec.Symbol);

                else if (winRec.Win is PortfolioWindow)
                {
                    List<string> portSyms = (winRec.Win as PortfolioWindow).GetIndexSymbols();
                    // A null list from a portfolio window adds nothing.
                    if (portSyms != null) syms.AddRange(portSyms);
                }
            }

            // Symbols shown in several windows are returned once.
            syms = syms.Distinct().ToList();
            return syms;
        }


        public static List<string> AutoConfigTradingPromptedIDs
        {
            get
            {
                return RUserConfig.AutoConfigTradingPromptedIDs;
            }
        }


        public static MTConfigDictionary<string, SiteSettingsUser> Sites
        {
            get
            {
                return RUserConfig.Sites;
            }
        }

        public static MTConfigDictionary<string, ShareSettingsUser> ShareSites
        {
            get
            {
                return RUserConfig.ShareSites;
            }
        }

        public static MTConfigDictionary<string, TradeSettingsUser> TradeSites
        {
            get
            {
                return RUserConfig.TradeSites;
            }
            // The setter is private, so outside code can change entries but cannot replace the
            // dictionary.
            private set
            {
                RUserConfig.TradeSites = value;
            }
        }

        /// <summary>
        /// Returns the TradeAcount for nodeID
        /// </summary>
        public static TradeAccount GetTradeAccount(string nodeID)
        {
            // Values are copied to a list so the loop works on a snapshot of the logins.
            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            foreach (TradeSettingsUser site in sites)
            {
                // Logins without an account list are skipped rather than dereferenced.
                if (site.Accounts == null) continue;
                TradeAccount account;
                // Logins are searched in TradeSites order and the first account with this NodeID
                // wins; unlike the key and account-number lookups, a disabled account can be
                // returned here.
                account = site.Accounts.Where(act => act.NodeID == nodeID).FirstOrDefault();
                if (account != null) return account;
            }
            return null;
        }

        public static TradeAccount GetTradeAccountByKey(string AccountKey)
        {
            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            foreach (TradeSettingsUser site in sites)
            {
                if (site.Accounts == null) continue;
                TradeAccount account;
                // Only enabled accounts match; a disabled account with the same key is passed over
                // and the search continues into later logins.
                account = site.Accounts.Where(act => act.AccountKey == AccountKey && act.Enabled).FirstOrDefault();
                if (account != null) return account;
            }
            return null;
        }

        public static string GetAccountKeyByAccountNumber(string AccountNumber)
        {
            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            foreach (TradeSettingsUser site in sites)
            {
                if (site.Accounts == null) continue;
                TradeAccount account;
                // Matches AccountID against the number and returns that account's AccountKey; the
                // result is null when no enabled account has it.
                account = site.Accounts.Where(act => act.AccountID == AccountNumber && act.Enabled).FirstOrDefault();
                if (account != null) return account.AccountKey;
            }
            return null;
        }

        public static TradeAccount GetTradeAccountByNick(string nick)
        {
            // The nick is read as "<login name>: <account name>": the text before ':' is compared
            // with the login Name and the text after ": " with the account Name.
            string accName = nick.SubstringBefore(":");
            string accNick = nick.SubstringAfter(": ");

            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            foreach (TradeSettingsUser TS in sites)
            {
                if (TS.Accounts == null) continue;

                TradeAccount account;
                // The login-name test is the same for every account of a login, so a login with a
                // different name yields no match at all.
                account = TS.Accounts.Where(act => TS.Name == accName && act.Name == accNick && act.Enabled).FirstOrDefault();
                if (account != null)
                {
                    return account;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the TradeAcount for siteID and account [to use if a provided ID is unknown]
        /// </summary>
        public static TradeAccount GetTradeAccount(string siteID, string accountID)
        {
            // Both IDs are required; blank input returns null without searching.
            if (string.IsNullOrWhiteSpace(siteID) || string.IsNullOrWhiteSpace(accountID)) return null;

            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            foreach (TradeSettingsUser site in sites)
            {
                if (site.Accounts == null) continue;

                TradeAccount account;
                // SiteID and AccountID must both match; Enabled is not checked here.
                account = site.Accounts.Where(act => act.SiteID == siteID && act.AccountID == accountID).FirstOrDefault();
                if (account != null)
                {
                    return account;
                }
            }
            return null;
        }

        /// <summary>
        /// Return a list of configured trade API site logins given a SiteID [There may be more than one login with multiple accounts)
        /// </summary>
        public static List<TradeSettingsUser> GetTradeLogins(string siteID)
        {
            // A blank siteID gives null, while an unknown siteID gives an empty list.
            if (string.IsNullOrWhiteSpace(siteID)) return null;
            List<TradeSettingsUser> sites = TradeSites.Values.Where(site => site.SiteID == siteID).ToList();
            return sites;
        }

        public static TradeAccount GetFirstTradeAccount(string siteID = null)
        {          
            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            TradeAccount firstAccount = null;
            foreach (TradeSettingsUser site in sites)
            {
                if (site.Accounts == null || site.Accounts.Count == 0) continue;
                foreach (TradeAccount account in site.Accounts)
                {
                    if (!account.Enabled) continue;
                    // Returns the first enabled account of the requested site in login order; with
                    // a blank siteID, the first enabled account overall.
                    if (account.SiteID == siteID || string.IsNullOrWhiteSpace(siteID)) return account;
                    // The first enabled account of any site is kept as a fallback, e.g. logins
                    // A{a1} and B{b1}: siteID "B" returns b1, siteID "C" returns a1, and if every
                    // account is disabled the result is null.
                    if (firstAccount == null) firstAccount = account;
                }
            }
            return firstAccount;
        }

        /// <summary>
        /// Use the trading streamer for a given account login [only works provided login is still connected] to return the correct tradeticket settings
        /// </summary>
        public static bool GetTradeTicketSettings(TradeAccount account, SymbolType symbolType, out MTTradeTicketSettings settings)
        {
            // settings is set to null first so it is assigned on every return path, including a
            // null account.
            settings = null;
            if (account == null) return false;
            IBaseStreamer ibs = CurrentApp.StreamSys.GetTradeStreamer(account);
            // With no streamer for the account the result is false and settings stays null.
            if (ibs != null)
            {
                // Settings are requested whenever a streamer exists, so settings can be filled
                // even when the method goes on to return false.
                settings = ibs.GetTradeTicketSettings(account.AccountID, symbolType);

                //if TradeStreamer is connected, return true, otherwise return false;
                if (ibs is Streamer.Streamer && !((ibs as Streamer.Streamer).State < Streamer.Streamer.StreamerConnState.Connected))
                {
                    // Reached only for a Streamer.Streamer whose State is at or above Connected in
                    // the enum's order; any other streamer type returns false even with settings
                    // filled.
                    return true;
                }
            }
            return false;
        }

        public static bool TradingIsConfigured
        {
            get
            {
                // Any enabled account on any site counts, since no siteID is passed.
                return (GetFirstTradeAccount() != null);
            }
        }

        /// <summary>
        /// Select developers can access ORA order pads and trading
        /// </summary>
        public static bool ORATradingEnabled
        {
            get
            {
                // Needs both IsCoreDeveloper and at least one enabled trade account on any site.
                return IsCoreDeveloper && GetFirstTradeAccount() != null;
            }
        }

        /// <summary>
        /// Returns true if an account authorised for trading is configured
        /// </summary>
        public static bool IsTradingConfigured(string siteID, List<KeyVal> accounts)
        {
            // This call resolves to the string overload with its defaults, so it passes when any
            // login with the siteID exists.
            if (!IsTradingConfigured(siteID)) return false; //Or TradingAccountsIDs = ""...
            // A null accounts list is treated like an empty one.
            if ((accounts?.Count ?? 0) == 0) return true; //Just site-level config is enough if no accounts specified
            List<TradeSettingsUser> sites = TradeSites.Values.ToList();
            if (sites.Count == 0) return false;

            //Check accounts configured at site-level
            foreach (KeyVal act in accounts)
            {
                // Each account key K has to equal the NodeID of some trade login from any site,
                // not only siteID; one missing key makes the whole check false.
                if (!sites.Exists(X => X.NodeID == act.K)) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if any account authorised for trading for the site [or the one specified] is configured
        /// </summary>
        public static bool IsTradingConfigured(string siteID, string SiteLoginHash = null, bool specificAccount = false)
        {
            // True exactly when GetConfiguredTradingSettings finds a matching login.
            TradeSettingsUser cfg = GetConfiguredTradingSettings(siteID, SiteLoginHash, specificAccount);
            return (cfg != null);        
        }

        public static TradeSettingsUser GetConfiguredTradingSettings(string siteID, string SiteLoginHash = null, bool specificAccount = false)
        {
            List<TradeSettingsUser> sites = TradeSites.Values.ToList();

            foreach (TradeSettingsUser site in sites)
            {
                // Only logins with the requested SiteID are considered, and the first one that
                // passes a test below is returned.
                if (site.SiteID == siteID)
                {
                    // Without a hash the first login for the site is returned; otherwise the hash
                    // is tried against the login's Username, then either against each AccountID
                    // (specificAccount) or against GetTradingAccountHash of all the login's
                    // accounts, always ignoring case.
                    if (string.IsNullOrWhiteSpace(SiteLoginHash)) return site;

                    //Check accounts configured at site-level
                    if (SiteLoginHash.Equals(site.Username, StringComparison.InvariantCultureIgnoreCase)) return site;

                    //Or check at specific site level
                    if (specificAccount)
                    {
                        //Check for specific account
                        foreach (TradeAccount acc in site.Accounts ?? new List<TradeAccount>())
                        {
                            // With specificAccount set, SiteLoginHash is compared as a plain
                            // account ID; a null Accounts list is treated as empty.
                            if (SiteLoginHash.Equals(acc.AccountID, StringComparison.InvariantCultureIgnoreCase)) return site;
                        }
                    }
                    else if (site.Accounts != null && site.Accounts.Count > 0)
                    {
                        //Check if hash of account IDs comparison matches the given account's hash
                        if (SiteLoginHash.Equals(GetTradingAccountHash(site.Accounts), StringComparison.InvariantCultureIgnoreCase)) return site;
                    }
                }
            }
            // Null when no login for siteID passes a test; a login that fails does not stop the
            // search of later logins.
            return null;
        }

        /// <summary>
        /// Given a list of trade accounts, get their hash for comparison purposes
        /// </summary>
        public static string GetTradingAccountHash(List<TradeAccount> accounts)
        {
            // Null for a null or empty list, so an account-less login never matches by hash.
            string accountHash = null;
            if (accounts != null && accounts.Count > 0)
            {
                List<string> sl = new List<string>();
                foreach (TradeAccount acc in accounts)
                {
                    sl.Add(acc.AccountID);
                }
                // Sorting makes the hash independent of account order: IDs "B2" and "A1" in either
                // order are joined as "A1,B2" before hashing.
                sl.Sort();
                // MD5 is requested from Util.Hash.ComputeHash over the comma-joined IDs with the
                // shared salt.
                accountHash = Util.Hash.ComputeHash(string.Join(",", sl), "MD5", AccountHashSaltPlaceholder);
            }
            return accountHash;
        }

        /// <summary>
        /// Given a list of trade accounts, get their hash for comparison purposes
        /// </summary>
        public static string GetTradingAccountHash(List<KeyVal> accounts)
        {
            string accountHash = null;
            if (accounts != null && accounts.Count > 0)
            {
                List<string> sl = new List<string>();
                foreach (KeyVal acc in accounts)
                {
                    // Uses the key K as the account ID, so a KeyVal list with the same IDs as a
                    // login's accounts yields the same hash as the TradeAccount overload.
                    sl.Add(acc.K);
                }
                sl.Sort();
                accountHash = Util.Hash.ComputeHash(string.Join(",", sl), "MD5", AccountHashSaltPlaceholder);
            }
            return accountHash;
        }

        /// <summary>
        /// Has system prompted to auto config trading based on pre-detected trade account(s) tied to quote
        /// </summary>
        public static bool HasTradingAutoConfigPrompted(string siteID, string userName = null)
        {
            // The prompt key combines string hash codes: siteID's hash times 17 times userName's
            // hash, with a null userName handled like an empty one; e.g. hashes 3 and 5 give
            // "255".
            string compare = ((siteID.GetHashCode() * 17) * (userName ?? "").GetHashCode()).ToString();
            // Locks on the shared list itself, the same object AddTradingAutoConfigPrompt locks,
            // so a check and an add cannot interleave.
            lock (AutoConfigTradingPromptedIDs)
            {
                if (AutoConfigTradingPromptedIDs.Contains(compare)) return true;
                return false;
            }
        }

        public static void AddTradingAutoConfigPrompt(string siteID, string userName = null)
        {
            // Built the same way as in HasTradingAutoConfigPrompted, so a recorded prompt is found
            // by that method.
            string compare = ((siteID.GetHashCode() * 17) * (userName ?? "").GetHashCode()).ToString();
            lock (AutoConfigTradingPromptedIDs)
            {
                // Keeps each key in the list at most once.
                if (AutoConfigTradingPromptedIDs.Contains(compare)) return;
                AutoConfigTradingPromptedIDs.Add(compare);
            }
        }






        /// <summary>
        /// List of recorded cached accounts
        /// </summary>        
        public static MTConfigDictionary<string, StoredAccount> CachedAccounts
        {
            get
            {
                return RUserConfig.CachedAccounts;
            }
        }

        /// <summary>
        /// Try to retrieve a list of cached accounts for a given connection
        /// </summary>
        /// <param name="connectionID">SiteID to return accounts for</param>
        public static List<KeyVal> GetCachedAccounts(string connectionID)
        {
            // Locks the CachedAccounts dictionary, the same object both RecordCachedAccounts
            // overloads lock while updating and cleaning it.
            lock (CachedAccounts)
            {
                //Retrieve accounts
                StoredAccount accountRec;
                if (CachedAccounts.TryGetValue(connectionID, out accountRec))
                {
                    List<KeyVal> ls = new List<KeyVal>();
                    // Each pair is copied into a new KeyVal, so a caller editing the returned
                    // items does not change the cached record.
                    foreach (KeyVal kV in accountRec.Accounts)
                    {
                        ls.Add(new KeyVal(kV.K, kV.V));
                    }
                    return ls;
                }
                // Null, not an empty list, when no record exists for connectionID.
                return null;
            }
        }

        public static void RecordCachedAccounts(string connectionID, List<KeyVal> accounts)
        {
            try
            {
                lock (CachedAccounts)
                {
                    StoredAccount accountRec = CachedAccounts.GetValue(connectionID);
                    if (accountRec == null)
                    {
                        // A new record gets its ConnectionID before it is added to the dictionary.
                        accountRec = new StoredAccount();
                        accountRec.ConnectionID = connectionID;
                        CachedAccounts.Add(accountRec);
                    }
                    accountRec.SetAccounts(accounts);
                    // Cleanup runs inside the same lock, after the record has been updated.
                    CleanupCachedAccounts();
                }
            }
            catch (Exception e)
            {
                // Any exception is logged at medium severity and swallowed; the caller sees no
                // failure.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }
        }


        public static void RecordCachedAccounts(string connectionID, string accounts)
        {
            try
            {
                lock (CachedAccounts)
                {
                    StoredAccount accountRec = CachedAccounts[connectionID];
                    if (accountRec == null)
                    {
                        accountRec = new StoredAccount();
                        accountRec.ConnectionID = connectionID;
                        CachedAccounts.Add(accountRec);
                    }
                    // This overload takes the accounts as one string, which
                    // StoredAccount.SetAccounts reads.
                    accountRec.SetAccounts(accounts);
                    CleanupCachedAccounts();
                }

            }
            catch (Exception e)
            {
                // Failures are logged and swallowed the same way as in the list overload.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e);
            }
        }


        /// <summary>
        /// Clean cached accounts with no activity for 20 days
        /// </summary>
        private static void CleanupCachedAccounts()
        {
            // Runs at most once while CachedAccountsCleaned stays true, so later recordings skip
            // the scan.
            if (CachedAccountsCleaned) return;

            // Records whose LastUsed is earlier than 20 days before the current UTC time are
            // removed: a record last used 30 days ago goes, one used 19 days ago stays.
            DateTime deadLine = DateTime.UtcNow.AddDays(-20);
            // Keys are copied first so entries can be removed while iterating.
            List<string> list = CachedAccounts.ToListKeys();
            foreach (string key in list)
            {
                if (CachedAccounts[key].LastUsed < deadLine) CachedAccounts.Remove(key);
            }

            CachedAccountsCleaned = true;
        }




        public static ReaderWriterLockSlim SitesLock
        {
            get
            {
                // SitesLock and StoredWindowsLock both return RUserConfigLock, so locking through
                // either property guards the same state.
                return RUserConfigLock;
            }
        }

        public static SiteSettingsUser GetOAuthKeys(string SiteID, string ServerID = null)
        {
            SiteSettingsUser site = null;

            // With a loaded user the site comes from Sites and may be null for an unknown SiteID,
            // which ends in a null result below.
            if (IsUserLoaded)
                site = Sites[SiteID];
            else
                //This means the connection is online only, no user config exists, but we still need a site object to proceed.
                site = new SiteSettingsUser() { NodeID = SiteID };

            if (site == null) return null;

            string consumerKey, consumerSecret;
            // CK and CS are overwritten only when AppAccount reports SUCCESS; otherwise the site
            // is returned with whatever keys it already had.
            if (AppAccount.GetAOathKeys(SiteID, ServerID, out consumerKey, out consumerSecret) == AppAccountSettingsClass.AuthResult.SUCCESS)
            {
                site.CK = consumerKey;
                site.CS = consumerSecret;
            }
            return site;
        }

        public static bool GetAOathInit(string SiteID, out long recID, ref string serverKey)
        {
            SiteSettingsUser site = Sites[SiteID];

            // True only for SUCCESS; recID and serverKey come straight from
            // AppAccount.GetAOathInit.
            return (AppAccount.GetAOathInit(SiteID, out recID, ref serverKey) == AppAccountSettingsClass.AuthResult.SUCCESS);
        }

        public static void DEBUG_LOGQuoteAccounts()
        {
            StringBuilder sb = new StringBuilder();
            // Quote sites are sorted by NodeID so the log lists them in a stable order.
            var sites = Sites.Values.OrderBy(X => X.NodeID).ToList();
            foreach (var site in sites)
            {
                // Each line flags pinned sites, shows "FALSE!" when the password is not saved, and
                // adds SmartPriority only when nonzero and Username only when not blank.
                sb.AppendLine(string.Format("\t {0}: {1} SavePassword={2}{3}{4}, LastUsed={5}", site.NodeID, site.Pinned ? "PINNED " : "", site.SavePassword ? "true" : "FALSE!",
                    (int)site.SmartPriority == 0 ? "" : ", SmartPriority=" + site.SmartPriority.ToString(), string.IsNullOrWhiteSpace(site.Username) ? "" : ", Username=" + site.Username,
                    site.LastUsed));
            }
            Trace.WriteLine(string.Format("LOG ALL DEFINED QUOTE ACCOUNTS:\r\n{0}", sb));
        }

        public static void DEBUG_LOGTradeAccounts()
        {
            StringBuilder sb = new StringBuilder();
            var sites = TradeSites.Values.OrderBy(X => X.SiteID).ToList();

            foreach (TradeSettingsUser site in sites)
            {
                // The loop runs over a copy of the login's account list.
                List<TradeAccount> accounts = new List<TradeAccount>(site.Accounts);
                foreach (TradeAccount acc in accounts)
                {
                    // Disabled accounts are prefixed with "DISABLED" and a tab; each line shows
                    // login name, account key and account name.
                    sb.AppendLine("\t" + (acc.Enabled ? "" : "DISABLED\t") + site.Name + ": " + acc.AccountKey + " : " + acc.Name);
                }
            }
            Trace.WriteLine(string.Format("LOG ALL DEFINED TRADING ACCOUNTS:\r\n{0}", sb));
        }



        /// <summary>
        /// Stored Window Layouts -- storage for window configs for:  
        /// 1) Scheduled user log-on windows 
        /// 2) Date/Persistent windows saved for quick retrieval
        /// </summary>
        public static MTConfigDictionary<string, MTLayoutBase> StoredWindows          //We need this to be serialized to an xml file.
        {
            get
            {
                return RUserConfig.Windows;
            }
        }

        public static List<MTLayoutBase> WindowsCloseHistory
        {
            get
            {
                return RUserConfig.WindowsCloseHistory;
            }
        }


        public static ReaderWriterLockSlim StoredWindowsLock
        {
            get
            {
                return RUserConfigLock;
            }
        }







        public static MTConfigDictionary<string, MTAlertBase> AlertDefaults
        {
            get
            {
                return RUserConfig.AlertDefaults;
            }
        }


        public static string GetQATItems(string winType)
        {
            lock (RUserConfig.QATItems)
            {
                // A blank or unknown window type gives null.
                if (!string.IsNullOrWhiteSpace(winType) && RUserConfig.QATItems.ContainsKey(winType)) return RUserConfig.QATItems[winType].V;
            }
            return null;
        }
        public static void SetQATItems(string winType, string value)
        {
            if (string.IsNullOrWhiteSpace(winType)) return;

            lock (RUserConfig.QATItems)
            {
                // An existing entry's V is updated in place; a new type gets a KeyVal keyed by the
                // type name.
                if (RUserConfig.QATItems.ContainsKey(winType)) RUserConfig.QATItems[winType].V = value;
                else RUserConfig.QATItems.Add(winType, new KeyVal(winType, value));
            }
        }




        public static bool GetQATBelowRibbon(string winType)
        {
            // The dashboard test is on the full type name and comes before the lock and the blank
            // check.
            if (winType == typeof(MTDashboard).FullName) return false; //No QAT for dashboard
            lock (RUserConfig.QATBelowRibbon)
            {
                // The value is stored as bool.ToString() text ("True" or "False") by
                // SetQATBelowRibbon and parsed back with false as the fallback.
                if (!string.IsNullOrWhiteSpace(winType) && RUserConfig.QATBelowRibbon.ContainsKey(winType)) return RUserConfig.QATBelowRibbon[winType].V.TryParse(false);
            }
            return false;
        }
        public static void SetQATBelowRibbon(string winType, bool value)
        {
            if (string.IsNullOrWhiteSpace(winType)) return;

            lock (RUserConfig.QATBelowRibbon)
            {
                // Stored as text in a KeyVal, in the same form GetQATBelowRibbon parses.
                if (RUserConfig.QATBelowRibbon.ContainsKey(winType)) RUserConfig.QATBelowRibbon[winType].V = value.ToString();
                else RUserConfig.QATBelowRibbon.Add(winType, new KeyVal(winType, value.ToString()));
            }
        }
    }
}
